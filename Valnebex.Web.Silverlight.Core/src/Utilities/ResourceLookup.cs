/*
 * Finds a resource by key in a resource dictionary. It checks the dictionary itself first, then
 * searches its merged dictionaries depth-first in order, and returns the first non-null hit or
 * null.
 */
using System.Windows;

namespace Valnebex.Web.Silverlight.Core.Utilities
{
    public class ResourceLookup
    { 
        static public object FindResource(ResourceDictionary resourceDictionary, object key)
        {
            if (resourceDictionary == null)
                return null;

            if (resourceDictionary.Contains(key))
                return resourceDictionary[key];

            foreach (ResourceDictionary resourceDictionaryTemp in resourceDictionary.MergedDictionaries)
            {
                object o = FindResource(resourceDictionaryTemp, key);
                if (o != null)
                    return o;
            }
            return null;
        }
    }
}
