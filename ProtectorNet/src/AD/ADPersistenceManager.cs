/*
 * Persists directory synchronization cookies as files under a caller-given folder, one file for
 * groups and one for users. SaveToken writes the raw cookie bytes, and RetreiveToken reads them
 * back into a new DirectorySynchronization. ClearToken deletes one or both files. Nothing is
 * cached, so every call goes straight to disk.
 */
using System;
using System.DirectoryServices;
using System.IO;
using System.Security.AccessControl;

namespace ProtectorNet.AD
{
    public class ADPersistenceManager : IADPersistenceManager
    {
        /// <summary>
        /// Formatted with the enum name, so PersistenceFileType.Group gives
        /// "ad-persist-Group.token".
        /// </summary>
        private const string TokenNameFormat = "ad-persist-{0}.token";

        public String TokenPath { get; private set; }

        public String TokenGroupFullPath
        {
            get
            {
                return Path.Combine(this.TokenPath, string.Format(TokenNameFormat, PersistenceFileType.Group));
            }
        }

        public String TokenUserFullPath
        {
            get
            {
                return Path.Combine(this.TokenPath, string.Format(TokenNameFormat, PersistenceFileType.User));
            }
        }

        public ADPersistenceManager(String tokenPath)
        {
            this.TokenPath = tokenPath;
        }

        //IADPersistenceManager

        /// <summary>
        /// Saves the token.
        /// </summary>
        /// <param name="objType">Type of the obj.</param>
        /// <param name="token">The token.</param>
        public void SaveToken(PersistenceFileType objType, ADPersistenceToken token)
        {
            // Only Group and User are written; any other value, such as All, writes nothing.
            // WriteAllBytes replaces an existing file and throws if the TokenPath folder does not
            // exist.
            if (objType == PersistenceFileType.Group)
            {
                File.WriteAllBytes(TokenGroupFullPath, SerializeToken(token));
            }
            else if (objType == PersistenceFileType.User)
            {
                File.WriteAllBytes(TokenUserFullPath, SerializeToken(token));   
            }
        }

        /// <summary>
        /// Retreives the token.
        /// </summary>
        /// <param name="objType">Type of the obj.</param>
        /// <returns></returns>
        public ADPersistenceToken RetreiveToken(PersistenceFileType objType)
        {
            // Returns null when the file is missing, when objType is neither Group nor User, or
            // when the stored bytes cannot be rebuilt.
            if (objType == PersistenceFileType.Group &&
                File.Exists(TokenGroupFullPath))
            {
                return DeserializeToken(File.ReadAllBytes(TokenGroupFullPath));
            }
            
            if (objType == PersistenceFileType.User &&
                File.Exists(TokenUserFullPath))
            {
                return DeserializeToken(File.ReadAllBytes(TokenUserFullPath));
            }
            
            return null;
        }

        /// <summary>
        /// Clears the token.
        /// </summary>
        /// <param name="objType">Type of the obj.</param>
        public void ClearToken(PersistenceFileType objType = PersistenceFileType.All)
        {
            // The default All removes both files; a missing file is not an error.
            if (objType == PersistenceFileType.Group || objType == PersistenceFileType.All)
            {
                if (File.Exists(TokenGroupFullPath))
                {
                    File.Delete(TokenGroupFullPath);
                }
            }

            if (objType == PersistenceFileType.User || objType == PersistenceFileType.All)
            {
                if (File.Exists(TokenUserFullPath))
                {
                    File.Delete(TokenUserFullPath);
                }
            }
        }

        private Byte[] SerializeToken(ADPersistenceToken token)
        {
            using (var writer = new MemoryStream())
            {
                // Only the cookie bytes are stored, not the options of the
                // DirectorySynchronization; a null token or null cookie throws here.
                var buffer = token.PersistenceCookie.GetDirectorySynchronizationCookie();
                writer.Write(buffer, 0, buffer.Length);

                return writer.ToArray();
            }
        }

        private ADPersistenceToken DeserializeToken(Byte[] data)
        {
            try
            {
                // The object is always rebuilt with ObjectSecurity, whatever options the saved one
                // had. Any exception is swallowed and turned into a null result.
                var ds = new DirectorySynchronization
                    (DirectorySynchronizationOptions.ObjectSecurity,
                    data);

                return new ADPersistenceToken(ds);
            }
            catch
            {
            }
            return null;
        }
    }
}
