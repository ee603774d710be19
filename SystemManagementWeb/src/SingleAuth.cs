/*
 * Keeps administrator accounts as one JSON AuthConfig file and reloads it from disk on every call,
 * so nothing is cached in memory. Each method that changes accounts holds a static lock across
 * load, change and save, so two changes in the same process cannot overwrite each other; reads
 * take no lock. Passwords are hashed with CyvonixSecurityProvider under a per-account salt, and a
 * login is checked by hashing again with the stored salt. Subclasses can point FileName at another
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ProtectorWeb.Helpers;

namespace SystemManagementWeb
{
    /// <summary>
    /// Administrator accounts of a single-instance server, kept as an AuthConfig in a JSON file beside
    /// the service binaries; passwords are stored as salted hashes.
    /// </summary>
    public class SingleAuth : IAuth
    {
        /// <summary>
        /// Set once from the AppDomain's base directory; FileName returns it unless a subclass
        /// overrides it.
        /// </summary>
        public static string authFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Auth.settings");

        /// <summary>
        /// Static, so every instance in the AppDomain shares the same lock.
        /// </summary>
        private static object _LockObj = new object();

        protected virtual string FileName
        {
            get { return authFileName; }
        }

        protected AuthConfig Load()
        {
            // A missing file means no accounts rather than an error; the first Save creates the
            // file.
            if (!File.Exists(FileName))
            {
                return new AuthConfig { Admins = new List<Administrator>() };
            }

            var config = JsonConvert.DeserializeObject<AuthConfig>(File.ReadAllText(FileName));
            // JSON that has no Admins value deserializes with a null list, which is replaced by an
            // empty one so callers can rely on it.
            if (config.Admins == null)
            {
                config.Admins = new List<Administrator>();
            }
            return config;
        }

        protected void Save(AuthConfig config)
        {
            // The whole file is rewritten each time.
            File.WriteAllText(FileName, JsonConvert.SerializeObject(config, Formatting.Indented));
        }

        private static bool PasswordMatches(Administrator admin, string password)
        {
            // A null password never matches.
            return password != null && CyvonixSecurityProvider.Encrypt(password, admin.Salt) == admin.PasswordHash;
        }

        /// <summary>
        /// Stores the password's hash under a new salt.
        /// </summary>
        private static void SetPassword(Administrator admin, string password)
        {
            int salt;
            admin.PasswordHash = CyvonixSecurityProvider.Encrypt(password, out salt);
            admin.Salt = salt;
        }

        public bool Authenticate(string username, string password)
        {
            Administrator admin = GetAdmin(username);
            // The username is matched without regard to case, and a disabled account fails even
            // with the right password.
            return admin != null && admin.Enabled && PasswordMatches(admin, password);
        }

        public bool Add(Administrator administrator, string password)
        {
            lock (_LockObj)
            {
                AuthConfig config = Load();
                // Names that differ only in case clash, so "Admin" is refused when "admin" exists.
                // The passed object itself gets the new hash and salt before it is stored.
                if (config.Admins.Any(e => string.Equals(e.Username, administrator.Username, StringComparison.OrdinalIgnoreCase)))
                {
                    return false;
                }

                SetPassword(administrator, password);
                config.Admins.Add(administrator);
                Save(config);
                return true;
            }
        }

        public void Remove(Administrator administrator)
        {
            lock (_LockObj)
            {
                AuthConfig config = Load();
                // An unknown Id leaves the list as it was, and it is still saved.
                config.Admins = config.Admins.Where(e => e.Id != administrator.Id).ToList();
                Save(config);
            }
        }

        /// <summary>
        /// False, and nothing changed, when the current password is wrong.
        /// </summary>
        public bool ChangePassword(Administrator admin, string currentPassword, string newPassword)
        {
            lock (_LockObj)
            {
                AuthConfig config = Load();
                // Only the Id of the passed object is used; the hash is checked and changed on the
                // stored copy.
                Administrator stored = config.Admins.FirstOrDefault(e => e.Id == admin.Id);
                if (stored == null || !PasswordMatches(stored, currentPassword))
                {
                    return false;
                }

                SetPassword(stored, newPassword);
                Save(config);
                return true;
            }
        }

        /// <summary>
        /// The password is changed only when the request carries one.
        /// </summary>
        public bool Update(Guid id, UpdateAdministrator request)
        {
            lock (_LockObj)
            {
                AuthConfig config = Load();
                Administrator admin = config.Admins.FirstOrDefault(e => e.Id == id);
                if (admin == null)
                {
                    return false;
                }

                admin.Username = request.Username;
                admin.SystemAdmin = request.SystemAdmin;
                admin.Enabled = request.Enabled;
                // A null or empty password keeps the existing hash and salt.
                if (!string.IsNullOrEmpty(request.Password))
                {
                    SetPassword(admin, request.Password);
                }
                Save(config);
                return true;
            }
        }

        public Administrator GetAdmin(string username)
        {
            // Each lookup reads the file again.
            return Load().Admins.FirstOrDefault(e => string.Equals(e.Username, username, StringComparison.OrdinalIgnoreCase));
        }

        public Administrator GetAdmin(Guid guid)
        {
            return Load().Admins.FirstOrDefault(e => e.Id == guid);
        }

        public IList<Administrator> List()
        {
            // The list is freshly loaded, so changes made to it are not saved.
            return Load().Admins;
        }
    }
}
