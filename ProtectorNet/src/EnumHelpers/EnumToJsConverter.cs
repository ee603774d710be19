/*
 * Turns each given enum type into a list of its members' integer values, names and descriptions,
 * and stores each list in Results under the type's short name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ProtectorNet.Data.Helpers;

namespace ProtectorNet.EnumHelpers
{
    public class EnumInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string SecondaryInfo { get; set; }
        public int Value { get; set; }
    }

    public class EnumToJsConverter
    {
        public Dictionary<string, List<EnumInfo>> Results { get; set; }
        public EnumToJsConverter(params Type[] types)
        {
            Results = new Dictionary<string, List<EnumInfo>>();
            // Distinct keeps a type listed twice from being added again, but two different types
            // with the same short name still make Add throw.
            foreach (var t in types.Distinct())
            {
                // Convert.ToInt32 handles enums whose underlying type is
                // not int.
                var enums = Enum.GetValues(t).Cast<object>().Select(s => new EnumInfo { Value = Convert.ToInt32(s), Name = s.ToString(), Description = DescriptiveEnumHelper.GetDescriptionForEnum(s) }).ToList();
                // The key is the text after the last dot, so System.DayOfWeek is stored as
                // DayOfWeek.
                Results.Add(t.ToString().Split('.').Last(), enums);
            }
        }
    }
}
