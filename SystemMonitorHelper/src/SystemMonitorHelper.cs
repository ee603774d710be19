/*
 * Copies a configuration file into a directory that is read from a registry value, and reports the
 * outcome through the process exit code. Main passes the raw arguments to ParseArguments, which
 * builds a dictionary of the command and its lower-cased options. It then checks that the required
 * options are present and calls UploadCommConfigFromRegistryDirectory. Exit code 1 means no
 * arguments were given, 2 means a parse or validation error, 3 means the copy failed, and 0 means
 * success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace ProtectorSystemMonitor
{
    public class SystemMonitorHelper
    {

        const String commandKey = "command";
        static int Main(string[] args)
        {
            if(args.Length == 0)
            {
                Console.Error.WriteLine("No Command Supplied");
                return 1;
            }

            try
            {
                Dictionary<String, String> arguments = ParseArguments(args);

                // Every option key starts with "-", so no option can overwrite this entry.
                String command = arguments[commandKey];
                if (command == "UploadCommConfigFromRegDir")
                {

                    
                    // Keys were lower-cased during parsing, so "-RegKey" also matches here. A
                    // trailing option with no value still passes this check, but its value is
                    // null.
                    if (!arguments.Keys.Contains("-regkey"))
                        throw new InvalidOperationException("Missing Paramater regkey");
                    if (!arguments.Keys.Contains("-inputfile"))
                        throw new InvalidOperationException("Missing Paramater inputFile");

                    if (!arguments.Keys.Contains("-outputfilename"))
                        throw new InvalidOperationException("Missing Paramater outputFileName");

                    return UploadCommConfigFromRegistryDirectory(arguments["-regkey"],
                                                                 arguments["-inputfile"],
                                                                 arguments["-outputfilename"]);

                }

                throw new InvalidOperationException("Invalid Command Supplied");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 2;
            }
        }


        private static int UploadCommConfigFromRegistryDirectory(String regKey,
                                                                 String inputFile,
                                                                 String outputFileName)
        {
            try
            {
                // For "HKEY_LOCAL_MACHINE\Software\App\OutDir", the value name is "OutDir" and the
                // key path is "HKEY_LOCAL_MACHINE\Software\App\", including the trailing
                // backslash.
                string regKeyValue = regKey.Split('\\').Last();
                string regValue = (string)(Registry.GetValue(regKey.Substring(0, regKey.Length - regKeyValue.Length), regKeyValue, null));

                if (String.IsNullOrEmpty(regValue))
                    throw new InvalidOperationException("Could Not Locate Output Directory in registry key " + regKey);

                


                if (!File.Exists(inputFile))
                    throw new InvalidOperationException("Could Not Open input file " + inputFile);

                // The paths are joined by plain concatenation, so the registry directory must end
                // with a path separator.
                string outputFullFileName = regValue + outputFileName;
                if (File.Exists(outputFullFileName))
                {
                    if (File.Exists(outputFullFileName + ".bak"))
                    {
                        File.Delete(outputFullFileName + ".bak");
                    }

                    // Renaming the existing file clears the target path, so File.Copy without
                    // overwrite can succeed. Any older .bak is deleted first, so only one backup
                    // is kept.
                    File.Move(outputFullFileName, outputFullFileName + ".bak");
                }
                    


                File.Copy(inputFile, outputFullFileName);

                return 0;
            }
            catch(Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 3;
            }
        }

        private static Dictionary<String, String> ParseArguments(String[] args)
        {
            if (args.Length == 0 || args[0].StartsWith("-"))
                throw new InvalidOperationException("No Command Supplied");

            Dictionary<String, String> arguments = new Dictionary<string, string>();
            arguments.Add(commandKey, args[0]);

            // Odd indices hold option keys and even indices hold their values. For ["Upload",
            // "-a", "x"], index 1 maps "-a" to "x".
            for(int argIndex = 1; argIndex < args.Length; argIndex++)
            {
                bool argKey = (argIndex % 2) != 0;

                if (argKey)
                {
                    if (!args[argIndex].StartsWith("-"))
                        throw new InvalidOperationException(String.Format("Invalid argument {0} for command {1} ",
                            args[argIndex],
                            args[0]));

                    String value = (args.Length >= (argIndex+2)) ? args[argIndex + 1] : null;
                    // Dictionary.Add throws on a repeated key, and Main reports that as exit code
                    // 2.
                    arguments.Add(args[argIndex].ToLower(), value);
                }
            }

            return arguments;
        }
    }
}
