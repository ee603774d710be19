/*
 * Supplies a per-property CSS-class attribute and internal extensions that insert or overwrite
 * dictionary entries, join HTML fragments in order, and test by reflection whether an object has a
 * named public property.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Text;
using ProtectorNet.Common.Data;
using ProtectorNet.Dao;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.WebHelpers;
using ServiceStack.Html;
using Image = System.Drawing.Image;

namespace ProtectorNet.Helpers
{
    [System.AttributeUsage(
        System.AttributeTargets.Property, 
        AllowMultiple = false,
        Inherited = true)]
    public class CustomHtmlAttributes: System.Attribute
    {
        /// <summary>
        /// Classes to apply to the Html element
        /// </summary>
        public string CssClasses { get; set; }
    }

    /// <summary>
    /// Helper extensions for modifying the dictionaries before sending them to html helpers for generating
    /// the underlying html
    /// </summary>
    internal static class DictionaryHelperExtensions
    {
        internal static void AddOrUpdate<KT,VT>(this Dictionary<KT,VT> dictionary, KT key, VT value)
        {
            // Checking first matters because Add throws on a key that is already present, so an
            // existing key is overwritten instead.
            if (dictionary.Keys.Contains(key))
            {
                dictionary[key] = value;
            }
            else
            {
                dictionary.Add(key, value);
            }
        }

        internal static MvcHtmlString Concat(this MvcHtmlString htmlString, params MvcHtmlString[] items)
        {
            var sb = new StringBuilder(htmlString.ToHtmlString());
            // The cast to object makes the null test a plain reference check, so null items are
            // skipped; Concat(a, null, b) yields a followed by b.
            foreach (var item in items.Where(i => (object)i != null))
            {
                sb.Append(item.ToHtmlString());
            }
            return MvcHtmlString.Create(sb.ToString());
        }

        internal static bool PropertyExists(object obj, string propertyName)
        {
            // Looks up public properties by exact name, and a null obj throws before the lookup.
            return obj.GetType().GetProperty(propertyName) != null;
        }
    }

}
