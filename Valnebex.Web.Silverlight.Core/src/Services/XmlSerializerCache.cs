using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Valnebex.Web.Silverlight.Core.Services.ServiceModel;

namespace Valnebex.Web.Silverlight.Core.Services
{
    /// <summary>
    /// One XmlSerializer is built per type and reused, because building one is costly.
    /// </summary>
    public static class XmlSerializerCache
    {
        private static Dictionary<Type, XmlSerializer> s_serializers = new Dictionary<Type, XmlSerializer>();
        private static Type s_responseType = typeof(Response);
        private static object s_locker = new object();

        public static XmlSerializer GetSerializer(Type type)
        {
            // Every read and Add is made under the lock: the dictionary is not safe to read while
            // another thread adds to it, and two threads cannot both Add the same type.
            lock (s_locker)
            {
                if (!s_serializers.ContainsKey(type))
                {
                    s_serializers.Add(type, new XmlSerializer(type));
                }

                return s_serializers[type];
            }
        }

        public static XmlSerializer GetResponseSerializer()
        {
            return GetSerializer(s_responseType);
        } 
    }
}
