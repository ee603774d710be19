using System.Dynamic;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace ProtectorNet.Linking.Util
{
    public static class XElementExtensions
    {
        /// <summary>
        /// Converts the element to the same javascript-like structure the JSON wrapper returns:
        /// an ExpandoObject, or the plain value for an element that only holds text.
        /// </summary>
        public static dynamic ToDynamic(this XElement element, bool omitRootObject)
        {
            var token = JToken.Parse(JsonConvert.SerializeXNode(element, Formatting.None, omitRootObject));
            if (token is JObject)
            {
                return JsonConvert.DeserializeObject<ExpandoObject>(token.ToString(), new ExpandoObjectConverter());
            }
            return token.ToObject<object>();
        }
    }
}
