/*
 * Turns an expression, resolved against an action context by the base class, into a file wrapper.
 * The resolved text is Base64-decoded and split into a 20-byte header and three payloads (content,
 * MIME type and file name), the same layout FileContentWrapper.ToString writes. SetValue replaces
 * the expression that later GetValue calls read.
 */
using ProtectorNet.Linking.ContentWrappers;
using System;
using System.IO;
using System.Text;

namespace ProtectorNet.Linking.ActionVariables
{
    /// <summary>
    /// Extend this class to provider easier access to custom actionvariable implementations
    /// 
    /// This class provides various methods so you can find this actionvariable in the correct place
    /// </summary>
    public class FileAttachmentActionVariable : ActionVariableBase, IActionVariable<string, FileContentWrapper>
    {
        /// <summary>
        /// Unresolved expression; if it is null or empty, GetValue returns null before any lookup.
        /// </summary>
        private string expression;
      
       


        public FileAttachmentActionVariable(string val) {
            this.expression = val;
        
        
            
        }
        public FileContentWrapper GetValue(IActionContext context)
        {
            if (string.IsNullOrEmpty(expression)) return null;

            string val = GetExpressionAsString(context, expression, false, 0);
            if (string.IsNullOrEmpty(val)) return null;
            // Convert.FromBase64String throws FormatException when the resolved text is not valid
            // Base64.
            byte[] buf = Convert.FromBase64String(val);
            //Validity check
            if (!(
            buf[0] == 8 && buf[1] == 0 && buf[2] == 8 && buf[3] == 8 && buf[4] == 0 && buf[5] == 8 && buf[6] == 0 && buf[7] == 9
                ))
            {
                return null;
            }
            // Header layout: bytes 0-7 hold the marker, 8-15 the content length, 16-17 the MIME
            // length and 18-19 the name length, read in the machine's byte order as
            // BitConverter.GetBytes wrote them.
            Int64 fileSize = BitConverter.ToInt64(buf, 8);
            Int16 mimeSize = BitConverter.ToInt16(buf, 16);
            Int16 filenameSize = BitConverter.ToInt16(buf, 18);
            // Example: 3 content bytes, a 10-byte MIME type and a 5-byte name need exactly 20 + 3
            // + 10 + 5 = 38 bytes; any other total yields null.
            if (!(buf.Length == (20L + fileSize + mimeSize + filenameSize))) 
            {
                return null; 
            }
            // Here filename receives the content bytes and file receives the name bytes, following
            // the payload order.
            byte[] filename = new byte[fileSize];
            byte[] mime = new byte[(Int16)mimeSize];
            byte[] file = new byte[(Int16)filenameSize];
            for (Int64 i = 0; i < fileSize; i++) {
                filename[i] = buf[i + 20];
            }
            for (Int64 i = 0; i < mimeSize; i++)
            {
                mime[i] = buf[i + 20 + fileSize];
            }
            for (Int64 i = 0; i < filenameSize; i++)
            {
                file[i] = buf[i + 20 + fileSize + mimeSize];
            }
            string mimeType = Encoding.UTF8.GetString(mime), fileName = Encoding.UTF8.GetString(file);
            return new FileContentWrapper(new MemoryStream(filename), fileName, mimeType);
            
        }

    

    
        public void SetValue(string val)
        {
            this.expression = val;
        }
    }
}
