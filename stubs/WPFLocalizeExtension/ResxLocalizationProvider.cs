// Stands in for WPFLocalizeExtension's ResxLocalizationProvider (WPFLocalizeExtension.Providers),
// which no registry serves: reads the texts from the resx dictionary named by the attached
// DefaultAssembly/DefaultDictionary properties (the last ones set are used for every lookup).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://wpflocalizeextension.codeplex.com", "WPFLocalizeExtension.Providers")]
[assembly: XmlnsDefinition("http://wpflocalizeextension.codeplex.com", "WPFLocalizeExtension.Extensions")]

namespace WPFLocalizeExtension.Providers
{
    public class ResxLocalizationProvider
    {
        private static string defaultAssembly;
        private static string defaultDictionary;
        private static readonly Dictionary<string, ResourceManager> managers = new Dictionary<string, ResourceManager>();

        public static readonly DependencyProperty DefaultAssemblyProperty = DependencyProperty.RegisterAttached(
            "DefaultAssembly", typeof(string), typeof(ResxLocalizationProvider),
            new PropertyMetadata(null, (d, e) => defaultAssembly = (string)e.NewValue));

        public static readonly DependencyProperty DefaultDictionaryProperty = DependencyProperty.RegisterAttached(
            "DefaultDictionary", typeof(string), typeof(ResxLocalizationProvider),
            new PropertyMetadata(null, (d, e) => defaultDictionary = (string)e.NewValue));

        public static string GetDefaultAssembly(DependencyObject obj)
        {
            return (string)obj.GetValue(DefaultAssemblyProperty);
        }

        public static void SetDefaultAssembly(DependencyObject obj, string value)
        {
            obj.SetValue(DefaultAssemblyProperty, value);
        }

        public static string GetDefaultDictionary(DependencyObject obj)
        {
            return (string)obj.GetValue(DefaultDictionaryProperty);
        }

        public static void SetDefaultDictionary(DependencyObject obj, string value)
        {
            obj.SetValue(DefaultDictionaryProperty, value);
        }

        /// <summary>
        /// The text of a key in the culture given, from the manifest resource
        /// "*.&lt;DefaultDictionary&gt;.resources" of the assembly named DefaultAssembly.
        /// </summary>
        internal static string GetString(string key, CultureInfo culture)
        {
            string name = defaultAssembly + ":" + defaultDictionary;
            ResourceManager manager;
            lock (managers)
            {
                if (!managers.TryGetValue(name, out manager))
                {
                    Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == defaultAssembly)
                                        ?? Assembly.Load(defaultAssembly);
                    string resource = assembly.GetManifestResourceNames().First(n => n.EndsWith("." + defaultDictionary + ".resources"));
                    manager = new ResourceManager(resource.Substring(0, resource.Length - ".resources".Length), assembly);
                    managers[name] = manager;
                }
            }
            return manager.GetString(key, culture);
        }
    }
}
