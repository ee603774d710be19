using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Data.Helpers;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// Enum Definition (can be used for single or multiple enums)
    /// </summary>
    public class EnumInfo
    {
        /// <summary>
        /// Name of the Enum
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Unique Id of the Enum
        /// </summary>
        public int Id { get; set; }
    }

    /// <summary>
    /// A response object containing a list of Enums
    /// </summary>
    public class EnumResponse<T>
    {
        /// <summary>
        /// A list of <see cref="EnumInfo"/> definitions
        /// </summary>
        public List<EnumInfo> Results { get; set; }

        /// <summary>
        /// Builds the list once per instance from every value of T; the cast to int throws if T's
        /// underlying type is not int.
        /// </summary>
        public EnumResponse()
        {
            Results = (from object s in System.Enum.GetValues(typeof(T))
                       select new EnumInfo { Id = (int)s, Name = DescriptiveEnumHelper.GetDescriptionForEnum<T>(s) }).ToList();
        }
    }

    /// <summary>
    /// A response object containing a dictionary of lists of Enums
    /// </summary>
    public class EnumsResponse
    {
        /// <summary>
        /// A dictionary of list of <see cref="EnumInfo"/> objects, keyed by type name
        /// </summary>
        public Dictionary<string, List<EnumInfo>> Results { get; set; }

        /// <param name="types">All Enum types must be included in the request as an array</param>
        public EnumsResponse(params System.Type[] types)
        {
            // Keys are the short type name after the last dot, so two enums of the same name in
            // different namespaces would collide.
            Results = new Dictionary<string, List<EnumInfo>>();

            // Distinct stops the same type being added twice, which would otherwise make
            // Dictionary.Add throw.
            foreach (var type in types.Distinct())
            {
                var enumTypes = (from object s in System.Enum.GetValues(type)
                                 select new EnumInfo { Id = (int)s, Name = DescriptiveEnumHelper.GetDescriptionForEnum(s) }).ToList();

                // For example a type named ProtectorNet.Db.Permissions is stored under the key
                // "Permissions".
                Results.Add(type.ToString().Split('.').Last(), enumTypes);
            }
        }
    }
}
