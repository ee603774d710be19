/*
 * Replaces a HolidayUserGroupTimeSpan collection's contents in place: it clears the collection,
 * then adds each given span in order.
 */
using System.Collections.Generic;

namespace ProtectorNet.Db
{
    public static class HUGTZExtensions
    {
        public static void ReplaceWith(this ICollection<HolidayUserGroupTimeSpan> collection, params HolidayUserGroupTimeSpan[] data)
        {
	        collection.Clear();
	        foreach (var i in data)
	        {
				collection.Add(i);
	        }
        }
    }
}
