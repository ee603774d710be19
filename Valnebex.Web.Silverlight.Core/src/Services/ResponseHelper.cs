/*
 * Turns HTTP replies into deserialized response objects and carries failures to event handlers.
 * ResponseHelper reads a reply from an async result, a raw string or a WebResponse, and peeks at
 * the first two characters to decide how to feed XmlSerializer. On the WebResponse paths and in
 * the untyped string method, any failure is replaced with an error response whose header Result is
 * Failed. RequestFailedEventArgs copies a header's Result, Description and Context so services can
 * raise a failure event from it. IsResponseOk is the success test those services apply to the
 * parsed object.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using Valnebex.Web.Silverlight.Core.Services.Logs;
using Valnebex.Web.Silverlight.Core.Services.ServiceModel;

namespace Valnebex.Web.Silverlight.Core.Services
{
    public sealed class RequestFailedEventArgs : EventArgs
    {
        public RequestFailedEventArgs()
        {
        }

        public RequestFailedEventArgs(int result, string description, int code)
        {
            Result = result;
            Description = description;
            Code = code;
        }

        public int Result { get; set; }
        public string Description { get; set; }
        public int Code { get; set; } // site code

        /// <summary>
        /// Context becomes Code; the header must be non-null, which callers ensure by substituting
        /// a synthetic header.
        /// </summary>
        public static RequestFailedEventArgs Create(Header header)
        {
            return new RequestFailedEventArgs(header.Result, header.Description, header.Context);
        }
    }

    public class ResponseHelper
    {
        public static bool IsResponseOk(HeaderedResponse response)
        {
            // Success needs all three parts: an object, a header, and a Result equal to
            // ReportResults.Success; a null at any step counts as failure.
            return (response != null) && (response.Header != null) && (response.Header.Result == (int) ReportResults.Success);
        }

        public static Response GetResponseFromString(string sReply)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                try
                {
                    // Because encoding happens inside the try, a null string is also caught
                    // (GetBytes throws on null) and yields the error response.
                    byte[] buffer = Encoding.UTF8.GetBytes(sReply);
                    stream.Write(buffer, 0, buffer.Length);
                    stream.Position = 0;

                    // A new serializer is built on each call instead of being taken from
                    // XmlSerializerCache.
                    XmlSerializer deserializer = new XmlSerializer(typeof(Response));
                    return (Response) deserializer.Deserialize(stream);
                }
                catch ( Exception )
                {
                    // Every parse error collapses to a Failed header with an empty description;
                    // the cause is not kept.
                    return CreateErrorResponse(string.Empty);
                }
            }
        }

        public static Response CreateErrorResponse(string sDescription)
        {
            return new Response()
                       {
                           Header = new Header()
                                        {
                                            Result = (int) ReportResults.Failed,
                                            Description = sDescription
                                        }
                       };
        }


        /// <summary>
        /// Relies on the HeaderedResponse constructor having created Header. If type does not
        /// derive from HeaderedResponse, the as cast gives null and null is returned.
        /// </summary>
        public static HeaderedResponse CreateErrorResponse(Type type)
        {
            HeaderedResponse response = Activator.CreateInstance(type) as HeaderedResponse;
            if (response != null)
            {
                response.Header.Result = (int) ReportResults.Failed;
            }
            return response;
        }

        public static string GetResponseString(IAsyncResult result)
        {
            // AsyncState must be the HttpWebRequest that started the call, or the cast throws
            // outside any try.
            HttpWebRequest webRequest = (HttpWebRequest) result.AsyncState;
            return GetResponseString(webRequest, result);
        }

        public static string GetResponseString(HttpWebRequest request, IAsyncResult result)
        {
            // Any failure, including one raised by EndGetResponse, returns an empty string instead
            // of throwing.
            try
            {
                HttpWebResponse webResponse = (HttpWebResponse)request.EndGetResponse(result);
                Stream stream = webResponse.GetResponseStream();
                StreamReader reader = new StreamReader(stream);
                return reader.ReadToEnd();
            }
            catch( Exception )
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// There is no try here, so exceptions from EndGetResponse or from deserialization reach
        /// the caller.
        /// </summary>
        public static Response GetResponseFromAsyncResult(IAsyncResult result)
        {
            HttpWebRequest webRequest = (HttpWebRequest)result.AsyncState;
            HttpWebResponse webResponse = (HttpWebResponse)webRequest.EndGetResponse(result);

            Stream stream = webResponse.GetResponseStream();
            StreamReader reader = new StreamReader(stream);

            // Two characters are peeked to detect a body that begins with CRLF. For example
            // "\r\n<Response>" goes to the reader branch, and "<Response>" goes to the rewind
            // branch.
            char[] testBuffer = new char[2];
            reader.Read(testBuffer, 0, 2);

            if (new String(testBuffer) != "\r\n")
            {
                // Rewinding lets the serializer read from the first byte, which undoes the peek.
                stream.Seek(0, SeekOrigin.Begin);
                stream.Position = 0;
                XmlSerializer ds = XmlSerializerCache.GetResponseSerializer();

                return (Response) ds.Deserialize(stream);
            }
            else
            {
                XmlSerializer deserializer = XmlSerializerCache.GetResponseSerializer();
                // The reader continues after the consumed CRLF, so the XML starts at the root
                // element.
                return (Response) deserializer.Deserialize(reader);
            }
        }

        public static object GetResponseFromString(string sReply, Type type)
        {
            object obj;
            using (MemoryStream stream = new MemoryStream())
            {
                byte[] buffer = Encoding.UTF8.GetBytes(sReply);
                stream.Write(buffer, 0, buffer.Length);
                stream.Position = 0;

                // Unlike the single-argument overload, encoding and serializer construction sit
                // outside the try, so only deserialization errors become an error object. That
                // object is a Response whatever type was requested.
                XmlSerializer deserializer = new XmlSerializer(type);

                try
                {
                    obj = deserializer.Deserialize(stream);
                }
                catch (Exception)
                {
                    obj = CreateErrorResponse(string.Empty);
                }
            }
            return obj;
        }
        /// <summary>
        /// Uses the same CRLF peek as the untyped overload, with a serializer built for the given
        /// type and no error handling.
        /// </summary>
        public static object GetResponseFromAsyncResult(IAsyncResult result, Type type)
        {
            HttpWebRequest webRequest = (HttpWebRequest)result.AsyncState;
            HttpWebResponse webResponse = (HttpWebResponse)webRequest.EndGetResponse(result);

            Stream stream = webResponse.GetResponseStream();
            StreamReader reader = new StreamReader(stream);

            char[] testBuffer = new char[2];
            reader.Read(testBuffer, 0, 2);

            if (new String(testBuffer) != "\r\n")
            {
                stream.Seek(0, SeekOrigin.Begin);
                stream.Position = 0;

                XmlSerializer deserializer = new XmlSerializer(type);
                return deserializer.Deserialize(stream);
            }
            else
            {
                XmlSerializer deserializer = new XmlSerializer(type);
                return deserializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// The reply's body read whole into memory (as Silverlight buffers a reply), so it can be rewound.
        /// </summary>
        private static Stream ReadWhole(WebResponse webResponse)
        {
            Stream stream = new MemoryStream();
            webResponse.GetResponseStream().CopyTo(stream);
            stream.Position = 0;
            return stream;
        }

        public static Response GetResponseFromWebResponse(WebResponse webResponse)
        {
            Response response = null;
            try
            {
                // Buffering the body is what makes the later Seek calls possible.
                Stream stream = ReadWhole(webResponse);
                StreamReader reader = new StreamReader(stream);

                char[] testBuffer = new char[2];

                // Logging the whole body consumes the reader, so the stream is then rewound and a
                // new reader is created, because the old one has already read past the start.
                LogService.LogInfo("GetResponseFromWebResponse: Got - " + reader.ReadToEnd());
                stream.Seek(0, SeekOrigin.Begin);
                reader = new StreamReader(stream);
                reader.Read(testBuffer, 0, 2);

                if (new String(testBuffer) != "\r\n")
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Position = 0;
                    XmlSerializer deserializer = XmlSerializerCache.GetResponseSerializer();
                    response = (Response) deserializer.Deserialize(stream);
                }
                else
                {
                    XmlSerializer deserializer = XmlSerializerCache.GetResponseSerializer();
                    response = (Response) deserializer.Deserialize(reader);
                }
             }
            catch
            {
            }
            finally
            {
                // The finally guarantees a non-null result: any swallowed exception, or a null
                // deserialization, ends in a Failed Response with an empty description.
                if (response == null)
                {
                    response = ResponseHelper.CreateErrorResponse(string.Empty);
                }
            }

            return response;
        }

        public static HeaderedResponse GetResponseFromWebResponse( WebResponse webResponse, Type type )
        {
            HeaderedResponse response = null;
            try
            {
                Stream stream = ReadWhole(webResponse);
                StreamReader reader = new StreamReader(stream);

                char[] testBuffer = new char[2];

                // This overload logs through LogErrorInfo, while the untyped overload uses
                // LogInfo.
                LogService.LogErrorInfo("GetResponseFromWebResponse: Got - " + reader.ReadToEnd());
                stream.Seek(0, SeekOrigin.Begin);
                reader = new StreamReader(stream);
                reader.Read(testBuffer, 0, 2);

                if (new String(testBuffer) != "\r\n")
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Position = 0;
                    XmlSerializer deserializer = new XmlSerializer(type);
                    // The as cast yields null when the parsed object is not a HeaderedResponse,
                    // and the finally then replaces it.
                    response = deserializer.Deserialize(stream) as HeaderedResponse;
                }
                else
                {
                    XmlSerializer deserializer = new XmlSerializer(type);
                    // A body starting with CRLF is parsed through the reader past that prefix.
                    response = deserializer.Deserialize(reader) as HeaderedResponse;
                }
            }
            catch
            {
            }
            finally
            {
                // CreateErrorResponse(type) returns an instance of the requested type with Result
                // Failed, so the callers' as casts to that type succeed; it is null only when type
                // is not a HeaderedResponse.
                if (response == null)
                {
                    response = CreateErrorResponse(type);
                }
            }

            return response; 
        }

        public static bool ParseResponse(Response response)
        {
            return true;
        }
    }
}
