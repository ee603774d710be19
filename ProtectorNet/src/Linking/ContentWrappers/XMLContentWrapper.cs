using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using ProtectorNet.Linking.Util;

namespace ProtectorNet.Linking.ContentWrappers
{
    /// <summary>
    /// IContentWrapper for xml data. 
    /// 
    /// Uses a dot-separated path to access data from content
    /// </summary>
    public class XMLContentWrapper : IContentWrapper
    {
        public object Content
        {
            get; private set;
        }
        private XDocument doc;
        /// <summary>
        /// Initialize a new wrapper with the given content
        /// </summary>
        /// <param name="content">Xml-Data in string form</param>
        public XMLContentWrapper(string content = null)
        {
            this.Content = content;
          
            this.doc = null;

        }
        public object Get(string pathToResult)
        {
            // An empty path or no content yields null without parsing.
            if (string.IsNullOrEmpty(pathToResult) || Content == null) return null;
            string[] pathSplit = pathToResult.Split('.');
            // Segment 0 names the root element, which is already the starting point, so matching
            // starts at segment 1.
            int pathPos = 1; //index 0 is not needed in an xml since, path determines actual level not
            if (this.doc == null)
            {
                // Parsed lazily once and cached. Set clears the cache so new content is reparsed.
                this.doc = XDocument.Parse(Content as string);
            }
            var currentElement = doc.Elements().First();
            
            return SearchRecursively(pathSplit, pathPos, currentElement);
        }

        /// <summary>
        /// Recursively search xml document. PathSplit determines how deep we have to go
        /// </summary>
        /// <param name="pathSplit">array of xml element names. Each element call a deeper traverse in the xml document</param>
        /// <param name="pathPos">The current index of the pathSplit to parse in this iteration</param>
        /// <param name="currentElement">current element in the xml document</param>
        /// <returns>Value of the element we search</returns>
        private object SearchRecursively(string[] pathSplit, int pathPos, XElement currentElement)
        {
            // A path that has run out of segments yields null.
            if (pathPos >= pathSplit.Count()) return null;
            string pathItem = pathSplit[pathPos];
            var lastItem = pathPos == (pathSplit.Count() - 1);
            // "name[n]" selects child n (zero-based) of a list element, and "name[]" or "name"
            // with the bracket selects the whole list. For example items[2] gives name "items" and
            // index 2. A non-numeric index makes int.Parse throw.
            bool isList = pathItem.EndsWith("]");
            string[] splitPathItem = pathItem.Replace("]", "").Split(new char[] { '[' }, StringSplitOptions.RemoveEmptyEntries);
            int singleIndex = splitPathItem.Count() > 1 ? int.Parse(splitPathItem[1]) : -1;

            //We have found the element we are looking for
            if (!isList && lastItem && currentElement.HasAttributes)
            {
                foreach (var a in currentElement.Attributes())
                {
                    if (a.Name == pathItem)
                    {
                        return a.Value;
                    }
                }
            }
          
            if (isList && currentElement.HasElements)
            {
                currentElement = currentElement.Elements().Where(a => a.Name == splitPathItem[0]).FirstOrDefault();
                if (currentElement == null) return null;
                // A list element is accepted only when all its children share a single element
                // name.
                bool isValidListElement = currentElement.Elements().Select(a => a.Name).Distinct().Count() == 1;
                bool extractSingle = splitPathItem.Count() > 1;
                if (!isValidListElement)
                {
                    return null;
                }
                //give me the whole list
                else if (lastItem && !extractSingle)
                {
                    // On the last segment without an index, every list item is returned as a
                    // dynamic object.
                    List<dynamic> li = new List<dynamic>();

                    foreach (XElement e in currentElement.Elements())
                    {
                        li.Add(e.ToDynamic(true));
                    }
                    return li;
                }
                else
                {
                    int i = 0;
                    foreach (XElement e in currentElement.Elements())
                    {
                        if (extractSingle)
                        {
                            if (i != singleIndex ) { i++; continue; }
                            else if (lastItem) return e.ToDynamic(true); 
                            return SearchRecursively(pathSplit, pathPos + 1, e); 
                        }
                        //its the first we encounter!
                        else if (e.Name == splitPathItem[0])
                        {
                            return SearchRecursively(pathSplit, pathPos + 1, e);
                        }
                        i++;
                    }

                }
            }
            else
            {
                // The first child with a matching name wins; later siblings of the same name are
                // ignored.
                foreach (var x in currentElement.Elements())
                {
                    if (x.Name == pathItem)
                    {
                        if (lastItem)
                        {
                            // Leaf elements return their text; elements with children or
                            // attributes return a dynamic object.
                            if (x.HasElements || x.HasAttributes) return x.ToDynamic(true);
                            return x.Value;
                        }
                        else
                        {
                            return SearchRecursively(pathSplit, pathPos + 1, x);
                        }

                    }
                }
            }
            return null;
           

        }

        public void Set(object content)
        {
            this.Content = content;
            this.doc = null;
        }

    }
}
