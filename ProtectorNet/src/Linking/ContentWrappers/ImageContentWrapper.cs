/*
 * Keeps image bytes as a Base64 string, converting on construction and on Set; Get ignores its
 * path and returns that string.
 */
using System;

namespace ProtectorNet.Linking.ContentWrappers
{
    /// <summary>
    /// Image content wrapper.
    /// </summary>
    class ImageContentWrapper : IContentWrapper
    {
        public ImageContentWrapper(byte[] data) {
            Content = Convert.ToBase64String(data);

        }

        public object Content { get; private set; }
        public object Get(string pathToResult)
        {
            return Content as string;
        }

        public void Set(object content)
        {
            Content = Convert.ToBase64String(content as byte[]);
        }
    }
}
