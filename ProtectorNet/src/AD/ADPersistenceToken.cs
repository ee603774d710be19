/*
 * Holds the DirectorySynchronization whose cookie ADPersistenceManager saves and restores; the
 * parameterless constructor leaves it null.
 */
using System.DirectoryServices;

namespace ProtectorNet.AD
{
    public class ADPersistenceToken
    {
        public DirectorySynchronization PersistenceCookie { get; internal set; }

        public ADPersistenceToken(DirectorySynchronization cookie)
        {
            PersistenceCookie = cookie;
        }

        public ADPersistenceToken()
        {
            PersistenceCookie = null;
        }
    }
}
