using System;

namespace ProtectorNet.Linking.ContentWrappers
{
    /// <summary>
    /// A simple content wrapper that wraps an object up and allows setter/getter operations to be performed.
    /// </summary>
    public interface IContentWrapper
    {
        /// <summary>
        /// Holds the wrapped value as set last.
        /// </summary>
        Object Content { get; }

        void Set(Object content);
        /// <summary>
        /// Reads a nested value by path from the wrapped content.
        /// </summary>
        Object Get(String pathToResult);
    }
}
