using System.Dynamic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace ProtectorNet.Linking.ContentWrappers
{
    /// <summary>
    /// JSON-based content provider
    /// </summary>
    public class JSONContentWrapper : IContentWrapper
    {
        public object Content
        {
            get; private set;
        }
        private JObject jsonObj;

        /// <summary>
        /// Initialize a new provider with the given content
        /// </summary>
        /// <param name="content">Json data in string format</param>
        public JSONContentWrapper(string content = null)
        {
            this.Content = content;
            this.jsonObj = null;

        }

        public override string ToString()
        {
            // Throws when Content is null.
            return this.Content.ToString();
        }
        public object Get(string pathToResult)
        {

            //get the actual json object. First call
            if (this.jsonObj == null)
            {
                // Parsed lazily once and cached until Set. The root must be a JSON object,
                // otherwise JObject.Parse throws.
                this.jsonObj = JObject.Parse(Content as string);
            }

            //select token from the given reference
            JToken element = this.jsonObj.SelectToken(pathToResult);
            if (element == null) return null;

            //Get javascript-like object structures
            ExpandoObjectConverter converter = new ExpandoObjectConverter();
            if (element is JArray)
            {
                //if its an list/array, each item should be parsed independently
                if (element.Children().Any(a => a is JValue))
                    return element.Children().Select(a => a is JValue ? (a as JValue).Value : (object)JsonConvert.DeserializeObject<ExpandoObject>(a.ToString(), converter)).ToList();
                return element.Children().Select(a => JsonConvert.DeserializeObject<ExpandoObject>(a.ToString(), converter));
            }
            else if (element is JValue)
            {
                //its a single value, using item.Value does already convert it to the right type:
                return (element as JValue).Value;
            }
            //probably an JObject, so convert it to a dynamic version
            return JsonConvert.DeserializeObject<ExpandoObject>(element.ToString(), converter);
        }

        public void Set(object content)
        {
            this.Content = content;
            this.jsonObj = null;

        }


    }
}
