// Stands in for WPFLocalizeExtension's LocalizeDictionary (WPFLocalizeExtension.Engine), which no
// registry serves: the culture that the {lex:Loc} texts are read in.
using System;
using System.Globalization;
using System.Threading;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary
    {
        private static readonly LocalizeDictionary instance = new LocalizeDictionary();

        private CultureInfo culture;

        public static LocalizeDictionary Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// When true, setting Culture also sets the current thread's culture and UI culture.
        /// </summary>
        public bool SetCurrentThreadCulture { get; set; }

        /// <summary>
        /// The culture of the texts (the thread's UI culture until set); setting it updates every
        /// {lex:Loc} target.
        /// </summary>
        public CultureInfo Culture
        {
            get { return culture ?? Thread.CurrentThread.CurrentUICulture; }
            set
            {
                culture = value;
                if (SetCurrentThreadCulture)
                {
                    Thread.CurrentThread.CurrentCulture = value;
                    Thread.CurrentThread.CurrentUICulture = value;
                }
                if (CultureChanged != null)
                    CultureChanged(this, EventArgs.Empty);
            }
        }

        internal event EventHandler CultureChanged;
    }
}
