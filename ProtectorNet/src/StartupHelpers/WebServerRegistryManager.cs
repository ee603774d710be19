/*
 * Reads web server settings from a fixed HKEY_LOCAL_MACHINE key, caches them in a static object,
 * and can write them back. The WebServerSettings getter loads lazily and reads the registry again
 * on each access while the last attempt failed, since a failed read yields an object with Loaded
 * false. UpdateRegistrySettings writes the cached values to the same key, so the values to store
 * are set on the object the getter returned before calling it. Both directions resolve each value
 * through a backslash-separated path relative to the root key, opening subkeys level by level down
 * to the value name.
 */
using log4net;
using Microsoft.Win32;
using System;

namespace ProtectorNet.StartupHelpers
{
    public static class WebServerRegistryManager
    {
        static readonly ILog log = LogManager.GetLogger( typeof( WebServerRegistryManager ) );

        //x64/x86 registry key handling
        static string rootPath = Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node\Valnebex\ValnebexAC" : @"SOFTWARE\Valnebex\ValnebexAC";

        /// <summary>
        /// Each path is relative to the root key and the last segment is the value name; the
        /// leading backslash makes Split produce an empty first segment, e.g. "", "WebServer",
        /// "HostName".
        /// </summary>
        static string HostNameKey = @"\WebServer\HostName";
        static string HostPortKey = @"\WebServer\HostPort";
        static string SMHostPortKey = @"\WebServer\SMHostPort";
        static string CommHostPortKey = @"\WebServer\CommHostPort";
        static string PathToInstallationKey = @"\WebServer\PathToInstallation";
        static string PathToWebAppKey = @"\WebServer\PathToWebApp";
        /// <summary>
        /// Read by GetRegistrySettings but not written by UpdateRegistrySettings.
        /// </summary>
        static string PathSMUser = @"\Installer\SMUser";

        /// <summary>
        /// Loaded is true only when every value was read and converted without an exception.
        /// </summary>
        public class WebServerRegistrySettings
        {
            public bool Loaded { get; set; } = false;
            public string HostName { get; set; }
            public int HostPort { get; set; }
            public int SMHostPort { get; set; }
            public int CommHostPort { get; set; }
            public string PathToInstallation { get; set; }
            public string PathToWebApp { get; set; }
            public string SMUser { get; set; }
        }

        /// <summary>
        /// Shared by the getter and UpdateRegistrySettings; null until the getter first runs.
        /// </summary>
        static WebServerRegistrySettings settings;

        public static WebServerRegistrySettings WebServerSettings
        {
            get
            {
                // A failed load is cached but not treated as final, so the next access tries the
                // registry again.
                if( settings == null || !settings.Loaded )
                {                    
                    settings = GetRegistrySettings();
                }

                return settings;
            }
        }

        public static void UpdateRegistrySettings()
        {
            // Nothing is written unless a load succeeded; settings is not null-checked, so the
            // getter must have run first.
            if( !settings.Loaded )
                return;

            try
            {
                RegistryKey registryKey;

                // On 64-bit Windows the 64-bit view is opened explicitly, and rootPath names the
                // Wow6432Node branch, so the same key is reached from 32-bit and 64-bit processes.
                if( Environment.Is64BitOperatingSystem )
                {
                    registryKey = RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry64 );
                }
                else
                {
                    registryKey = RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry32 );
                }

                // rootPath has no leading backslash, so every segment is a real subkey, opened one
                // at a time so a missing level can be logged by name.
                var foldersInPath = rootPath.Split('\\');

                // Go down the chain until we reach the key we need to modify (include failsafes in case the registry is changed)
                for( int i = 0; i < foldersInPath.Length; i++ )
                {
                    // These opens are read-only; SetValueFor reopens the further levels writable
                    // so the final key can take values.
                    registryKey = registryKey.OpenSubKey( foldersInPath[ i ] );

                    if( registryKey == null )
                    {
                        log.ErrorFormat( "Unable to open registry key {0} in the chain {1}", foldersInPath[ i ],rootPath );
                        return;
                    }
                }

                // SetValue picks the registry type from the object, so the int ports are stored as
                // DWORD values and the strings as string values.
                SetValueFor( HostNameKey, settings.HostName,registryKey );
                SetValueFor( HostPortKey, settings.HostPort,registryKey );
                SetValueFor( PathToInstallationKey, settings.PathToInstallation,registryKey );
                SetValueFor( PathToWebAppKey, settings.PathToWebApp,registryKey );
                SetValueFor( SMHostPortKey, settings.SMHostPort,registryKey );
                SetValueFor( CommHostPortKey, settings.CommHostPort, registryKey );
            }
            catch( Exception e )
            {
                log.Error( e );
                // Logged and then rethrown, so callers see the failure, unlike the read path.
                throw;
            }
        }

        static WebServerRegistrySettings GetRegistrySettings()
        {
            try
            {
                RegistryKey registryKey;

                if( Environment.Is64BitOperatingSystem ) {
                    registryKey = RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry64 );
                }
                else {
                    registryKey = RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry32 );
                }

                // The whole multi-level root path is opened in one call; if it is missing the key
                // is null and the first GetValueFor throws into the catch.
                registryKey = registryKey.OpenSubKey( rootPath );
                
                // A missing value comes back as null: ToString() on it throws and fails the whole
                // load, while Convert.ToInt32(null) gives 0, so a missing port alone still loads
                // as 0.
                return new WebServerRegistrySettings() {
                    HostName = GetValueFor( HostNameKey,registryKey ).ToString(),
                    HostPort = Convert.ToInt32( GetValueFor( HostPortKey,registryKey ) ),
                    SMHostPort = Convert.ToInt32( GetValueFor( SMHostPortKey,registryKey ) ),
                    PathToInstallation = GetValueFor( PathToInstallationKey,registryKey ).ToString(),
                    PathToWebApp = GetValueFor( PathToWebAppKey,registryKey ).ToString(),
                    CommHostPort = Convert.ToInt32( GetValueFor( CommHostPortKey, registryKey ) ),
                    SMUser = GetValueFor( PathSMUser, registryKey ).ToString(),
                    Loaded = true
                };
            }
            catch( Exception e )
            {
                log.Error( e );
                // Returns an empty, unloaded object instead of throwing; the getter keeps it but
                // retries.
                return new WebServerRegistrySettings();
            }
        }

        //retrieve KeyValue from the registry path given
        static object GetValueFor( string path, RegistryKey currentKey )
        {
            // For "\WebServer\HostPort" the segments are "", "WebServer" and "HostPort": the first
            // two open subkeys and the last is read as a value.
            var foldersInPath = path.Split('\\');
            
            RegistryKey registryKey = currentKey;

            for( int i = 0; i < foldersInPath.Length; i++ )
            {
                if( ( foldersInPath.Length - 1 ) == i ) {
                    return registryKey.GetValue(foldersInPath[i]);
                }

                // A missing subkey makes registryKey null, so the next step throws
                // NullReferenceException.
                registryKey = registryKey.OpenSubKey(foldersInPath[i]);
            }

            return null;
        }

        //set value for the specified key
        static void SetValueFor( string path, object value,RegistryKey currentKey )
        {
            var foldersInPath = path.Split('\\');

            RegistryKey registryKey = currentKey;

            // Each level before the last is opened writable because SetValue needs a writable key;
            // the value is created if absent, but missing subkeys are not.
            for( int i = 0; i < foldersInPath.Length; i++ ) {
                if( ( foldersInPath.Length - 1 ) == i ) {
                    registryKey.SetValue( foldersInPath[ i ], value );
                }
                else
                    registryKey = registryKey.OpenSubKey( foldersInPath[ i ], true );
            }
        }
    }
}
