using System;

namespace ProtectorNet.Linking.ContentWrappers
{
    /// <summary>
    /// Null-Object-Pattern.
    /// 
    /// This class is used as an instance of IContentWrapper if the given content might be valid, but we don't have a content-processor for it (yet)
    /// </summary>
    public class NullObjectContentWrapper : IContentWrapper
    {
        private object content;

        /// <summary>
        /// Content of the actionProcess
        /// </summary>
        public object Content
        {
            // The field is never assigned, so Content is always null.
            get
            {
                return this.content;
            }

        }

        /// <summary>
        /// Get specific node of data. Returns always null. This object will never process any data
        /// </summary>
        /// <param name="pathToResult">Path to traverse in this node</param>
        /// <returns>Always null</returns>
        public object Get(string pathToResult)
        {
            return null;
        }

        /// <summary>
        /// Set content to provider. Does nothing. This object will never process any data
        /// </summary>
        /// <param name="content">Content we wanna set</param>
        public void Set(object content)
        {
        }
    }
}
