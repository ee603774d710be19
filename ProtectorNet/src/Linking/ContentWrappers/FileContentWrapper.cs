/*
 * Holds a file's bytes in its own MemoryStream together with a name and MIME type, and serialises
 * all three into the Base64 string that FileAttachmentActionVariable.GetValue parses back. The
 * constructor and Set copy incoming streams from their start, so the wrapper never holds the
 * caller's stream. Set and Dispose release the held stream and swallow any error from doing so.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ProtectorNet.Linking.ContentWrappers
{
    public class FileContentWrapper : IContentWrapper, IDisposable
    {


        public object Content { get; private set; }
        /// <summary>
        /// The filename of the file
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// The mimetype of the given file
        /// </summary>
        public string MimeType { get; private set; }
        
        public FileContentWrapper(Stream data, string fileName, string mimeType)
        {
            MemoryStream ms = new MemoryStream();
            // Rewinding before the copy takes the whole stream regardless of where the caller left
            // it; a non-seekable stream throws here.
            data.Position = 0;
            data.CopyTo(ms);
            
            // CopyTo leaves ms positioned at its end; ToString reads it with ToArray, which
            // ignores position.
            this.Content = ms;
            this.FileName = fileName;
            this.MimeType = mimeType;


        }

        /// <summary>
        /// The path is ignored; callers get the held stream itself.
        /// </summary>
        public object Get(string pathToResult)
        {
            return Content;
        }

        public void Set(object content)
        {
            if (Content is Stream)
            {
                try
                {
                    (Content as Stream).Dispose();
                }
                catch { }

            }

            // Only streams replace the content; any other value leaves Content unchanged.
            if (content is Stream)
            {
                MemoryStream ms = new MemoryStream();
                (content as Stream).Position = 0;
                (content as Stream).CopyTo(ms);
                this.Content = ms;
            }
        }

        public void Dispose()
        {
            if (Content is Stream)
            {
                try
                {
                    (Content as Stream).Dispose();
                }
                catch { }

            }
        }

        public override string ToString()
        {
   
            // Without a MemoryStream there is nothing to encode, so the method returns null.
            if (Content is MemoryStream)
            {

                byte[] buf = (Content as MemoryStream).ToArray();

                byte[] mime = Encoding.UTF8.GetBytes(this.MimeType);
                byte[] filename = Encoding.UTF8.GetBytes(this.FileName);
                
                // Example: 3 content bytes, MIME "text/plain" (10 bytes) and name "a.txt" (5
                // bytes) give 20 + 3 + 10 + 5 = 38 bytes.
                byte[] fileBytes = new byte[20 + buf.Length + mime.Length + filename.Length];

                //64BIT
                fileBytes[0] = 8;
                fileBytes[1] = 0;
                fileBytes[2] = 8;
                fileBytes[3] = 8;
                fileBytes[4] = 0;
                fileBytes[5] = 8;
                fileBytes[6] = 0;
                fileBytes[7] = 9;
                byte[] lengthFile = BitConverter.GetBytes((Int64)buf.Length);
                byte[] lengthMime = BitConverter.GetBytes((Int16)mime.Length);
                byte[] lengthFilename = BitConverter.GetBytes((Int16)filename.Length);

                // Lengths go at the fixed offsets 8, 16 and 18, which GetValue reads back at the
                // same positions.
                Array.Copy(lengthFile, 0, fileBytes, 8, 8);
                Array.Copy(lengthMime, 0, fileBytes, 16, 2);
                Array.Copy(lengthFilename, 0, fileBytes, 18, 2);
                int startOffset = 20;
                for (int i = 0; i < buf.Length; i++)
                {
                    fileBytes[i + startOffset] = buf[i];
                }
                // Each payload starts where the previous one ended: content at 20, MIME at 20 plus
                // the content length, then the name after the MIME bytes.
                startOffset += buf.Length;
                for (int i = 0; i < mime.Length; i++)
                {
                    fileBytes[i + startOffset] = mime[i];
                }
                startOffset += mime.Length;
                for (int i = 0; i < filename.Length; i++)
                {
                    fileBytes[i + startOffset] = filename[i];
                }

                return Convert.ToBase64String(fileBytes);
            }
            

            return null;
        }
    }
}
