/*
 * Carries a user's Guid, given name, surname and distinguished name, read from a dictionary using
 * the lower-case keys that ADHelpers.Parse produces.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace ProtectorNet.AD
{
    public class ADUserInfo
    {
        private const string FIRST_NAME_FIELD = "givenname";
        private const string LAST_NAME_FIELD = "sn";
        private const string PATH_FIELD = "distinguishedname";

        public Guid Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Path { get; set; }

        public ADUserInfo() { }

        public ADUserInfo(Guid id)
        {
            Id = id;
        }

        /// <summary>
        /// Builds and returns a new instance for id rather than changing this one. Keys must match
        /// exactly, and other keys are ignored. A dictionary holding only "sn" fills LastName and
        /// leaves FirstName and Path null.
        /// </summary>
        public ADUserInfo UpdateFromQueryData(
            Guid id,
            SearchResult searchResult,
            Dictionary<string, object> fields)
        {
            var userInfo = new ADUserInfo(id);

            foreach (var fld in fields)
            {
                switch (fld.Key)
                {
                    case FIRST_NAME_FIELD:
                        userInfo.FirstName = fld.Value.ToString();
                        break;

                    case LAST_NAME_FIELD:
                        userInfo.LastName = fld.Value.ToString();
                        break;

                    case PATH_FIELD:
                        userInfo.Path = fld.Value.ToString();
                        break;
                }
            }

            return userInfo;
        }
    }
}
