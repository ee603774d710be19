/*
 * Two extension methods that append every element of a params array to an ICollection, in argument
 * order, one overload for HolidayFloorGroupTimeSpan and one for FloorTimeSpan.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using ProtectorNet.Common;

namespace ProtectorNet.Db
{
    /// <summary>
    ///     HolidayFloorGroupTimeSpan Extentions
    /// </summary>
    public static class HDTZExtensions
    {
        /// <summary>
        /// Calls Add once per item, so the collection's own Add rules apply. With no arguments
        /// nothing is added, while an explicit null array throws NullReferenceException at the
        /// Length check.
        /// </summary>
        public static void AddRange(this ICollection<HolidayFloorGroupTimeSpan> collection,
            params HolidayFloorGroupTimeSpan[] data)
        {
            HolidayFloorGroupTimeSpan[] array = data;
            for (int i = 0; i < array.Length; i++)
            {
                HolidayFloorGroupTimeSpan item = array[i];
                collection.Add(item);
            }
        }
    }

    /// <summary>
    ///     FloorTimeSpan Extentions
    /// </summary>
    public static class FTZExtensions
    {
        /// <summary>
        /// Same loop as the holiday overload. Duplicates are kept or rejected by whatever the
        /// collection's Add does; a List keeps them.
        /// </summary>
        public static void AddRange(this ICollection<FloorTimeSpan> collection,
            params FloorTimeSpan[] data)
        {
            FloorTimeSpan[] array = data;
            for (int i = 0; i < array.Length; i++)
            {
                FloorTimeSpan item = array[i];
                collection.Add(item);
            }
        }
    }
}
