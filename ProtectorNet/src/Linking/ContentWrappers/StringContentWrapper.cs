using System;

namespace ProtectorNet.Linking.ContentWrappers
{
    /// <summary>
    /// String based content provider
    /// </summary>
    public class StringContentWrapper : IContentWrapper
    {
        /// <summary>
        /// Get or set internal content representation
        /// </summary>
        public object Content { get; private set; }

        /// <summary>
        /// Initialize a new wrapper
        /// </summary>
        /// <param name="content">string to initialize</param>
        public StringContentWrapper(string content)
        {
            this.Content = content;
        }

        /// <summary>
        /// String based wrapper can't do anything by itself except the get null-Operation
        /// </summary>
        /// <param name="pathToResult">NOOP</param>
        /// <returns>content of internal representation as string</returns>
        public object Get(string pathToResult)
        {
            // Non-string content comes back as null.
            return this.Content as string;
        }

        /// <summary>
        /// Set new internal content
        /// </summary>
        /// <param name="content">Content to set as string</param>
        public void Set(object content)
        {
            // Non-string input is stored as null.
            this.Content = content as string;
        }

        /// <summary>
        /// String representation of internally stored content
        /// </summary>
        /// <returns>String representation</returns>
        public override string ToString()
        {
            if (Content == null) return null;
            return Content.ToString();
        }
    }
}
