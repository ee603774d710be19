/*
 * Flattens directory attributes from a DirectoryEntry or a SearchResult into a dictionary keyed by
 * lower-cased attribute name. Both overloads keep the first usable value of most attributes and
 * gather every "member" value into one list. They keep "user" or "group" only when a value is
 * exactly one of those words. The DirectoryEntry overload also takes accountexpires from the
 * matching SearchResult and skips COM-object values. On directory COM errors it returns what it
 * has read plus "isdeleted" set to the string "true".
 */
namespace ProtectorNet.AD
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.Linq;

    using log4net;

    public static class ADHelpers
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ADHelpers));

        // these fields require special handling 
        private const string FIELD_GROUP_MEMBER = "member";
        private const string FIELD_EXPIRES = "accountexpires";

        /// <summary>
        /// Keys come out lower-cased, so callers look up "givenname", not "givenName"; for example
        /// objectClass values top, person, user give "objectclass" -&gt; "top". searchResult must
        /// be non-null whenever the entry has accountexpires, since it is read without a check.
        /// </summary>
        public static Dictionary<string, object> Parse(this DirectoryEntry result, SearchResult searchResult)
        {
            var parsedEntry = new Dictionary<string, object>();
            var multiValues = new List<string>();
            try
            {
                foreach (string key in result.Properties.PropertyNames)
                {
                    multiValues = new List<string>();

                    // Enumerating each value corresponding to the attribute. null or empty values are skipped

                    foreach (object val in result.Properties[key])
                    {
                        // requires special handling in searchResult object
                        if (string.Equals(key, FIELD_EXPIRES, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The entry's own value is not used: the first accountexpires value of
                            // searchResult is stored, or null when it has none.
                            parsedEntry.Add(key.ToLower(), searchResult.Properties[FIELD_EXPIRES].Count > 0 ? searchResult.Properties[FIELD_EXPIRES][0] : null);
                            continue;
                        }

                        // Values exposed as raw COM objects are skipped, so an attribute made only
                        // of such values is left out.
                        if (val.GetType().ToString() == "System.__ComObject")
                        {
                            continue;
                        }

                        // Handling OU's here
                        if (string.Equals(key, "user", StringComparison.CurrentCultureIgnoreCase) || string.Equals(key, "group", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // If no value is exactly "user" or "group", the key is left out
                            // altogether.
                            if (val.ToString() == "user" || val.ToString() == "group")
                            {
                                parsedEntry.Add(key.ToLower(), val);
                                break;
                            }
                        }
                        else if (string.Equals(key, FIELD_GROUP_MEMBER))
                        {
                            // The dictionary holds this same list object, so values appended after
                            // the Add still show through it. The exact, case-sensitive "member"
                            // match makes key.ToLower() equal key, which keeps ContainsKey and Add
                            // in step.
                            multiValues.Add(val.ToString());
                            if (!parsedEntry.ContainsKey(key))
                            {
                                parsedEntry.Add(key.ToLower(), multiValues);
                            }
                        }
                        else
                        {
                            // Any other attribute keeps only the first value that gets here; break
                            // ignores the rest.
                            parsedEntry.Add(key.ToLower(), val);
                            break;
                        }
                    }
                }
            }
            catch (DirectoryServicesCOMException e)
            {
                // Caught before COMException, from which it derives; attributes already read stay
                // in the dictionary, and the marker is the string "true", not a bool.
                parsedEntry.Add("isdeleted", "true");
                log.Error(e);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // Only this exact message text sets the marker; any other COMException goes back
                // to the caller.
                if (ex.Message == "Unknown error (0x80005000)")
                {                   
                   //Account and group was found from active directory but any attributes was not returned 
                   //it is because it is just created in the AD with no attributes yet.
                   //Unknown error happens on the DirectoryEntry class. Once the account is in the AD, it becomes reachable.
                   parsedEntry.Add("isdeleted", "true");
                }
                else
                {
                    throw; 
                }
            }

            return parsedEntry;
        }

        /// <summary>
        /// Same rules without the accountexpires and COM-object cases, so accountexpires is stored
        /// as its first raw value. There is no try/catch, so directory errors reach the caller and
        /// no error marker is added.
        /// </summary>
        public static Dictionary<string, object> Parse(this SearchResult result)
        {
            var parsedEntry = new Dictionary<string, object>();
            var multiValues = new List<string>();
            foreach (string key in result.Properties.PropertyNames)
            {
                multiValues = new List<string>();

                // Enumerating each value corresponding to the attribute. null or empty values are skipped
                foreach (object val in result.Properties[key])
                {
                    if (string.Equals(key, "user", StringComparison.CurrentCultureIgnoreCase) || string.Equals(key, "group", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (val.ToString() == "user" || val.ToString() == "group")
                        {
                            parsedEntry.Add(key.ToLower(), val);
                            break;
                        }
                    }
                    else if (string.Equals(key, FIELD_GROUP_MEMBER))
                    {
                        multiValues.Add(val.ToString());
                        if (!parsedEntry.ContainsKey(key))
                        {
                            parsedEntry.Add(key.ToLower(), multiValues);
                        }
                    }
                    else
                    {
                        parsedEntry.Add(key.ToLower(), val);
                        break;
                    }
                }
            }

            return parsedEntry;
        }
    }
}
