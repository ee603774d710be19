/*
 * Copies a dictionary of named changes onto an action model's bindable properties. Each key is
 * matched to a public property marked with SupportsBindingAttribute, and the property's type picks
 * the conversion. Action-variable properties are updated in place through their own SetValue
 * overloads, while dictionary, primitive, string and DateTime properties are replaced through
 * reflection. Keys with no matching property are skipped, and values of a kind a branch does not
 * handle leave the model as it was.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProtectorNet.Linking.Actions;

namespace ProtectorNet.Linking.ActionVariables
{
    public class ActionBinder: IActionBinder
    {
        public void Bind<T>(T model, Dictionary<string, object> changes)
               where T : IAction
        {
            // A null model, a null dictionary or an empty dictionary returns without touching the
            // model.
            if (model == null ||
                changes == null ||
                changes.Keys.Count == 0)
            {
                return;
            }
            // Action-variable properties qualify even without a setter because the instance they
            // hold is fetched and changed rather than reassigned. The query is lazy, so it runs
            // again for every change below.
            var properties = model.GetType().GetProperties().Where(a=>a.CustomAttributes.Where(b=>b.AttributeType == typeof(SupportsBindingAttribute)).Any() && (a.CanWrite || typeof(ActionVariableBase).IsAssignableFrom(a.PropertyType)));

            // Values are taken as dynamic so the SetValue calls below bind to their run-time type.
            foreach (KeyValuePair<string, dynamic> change in changes)
            {
                // Names are compared exactly, case included, and the first matching property wins.
                var property = properties.Where(a => a.Name == change.Key).FirstOrDefault();
                if (property == null)
                {
                    continue; // no property match found in the model
                }

                var propType = property.PropertyType;
                if (propType == typeof(StringActionVariable))
                {
                    dynamic strVar = property.GetValue(model);
                    strVar.SetValue(change.Value);
                }
                else if (propType == typeof(FileAttachmentActionVariable))
                {
                    dynamic fileVar = property.GetValue(model);
                    fileVar.SetValue(change.Value);
                }
                else if (propType == typeof(DictionaryActionVariable))
                {
                    // Only a JObject, a Dictionary<string, object> or a Dictionary<string, string>
                    // is converted here, and any other value leaves the property as it was. Each
                    // branch assigns a new DictionaryActionVariable instead of changing the
                    // existing one.
                    if (change.Value is Newtonsoft.Json.Linq.JObject)
                    {
                        DictionaryActionVariable val = ((Newtonsoft.Json.Linq.JObject)change.Value).ToObject<DictionaryActionVariable>();
                        property.SetValue(model, val);
                    }
                    else if (change.Value is Dictionary<string, object>)
                    {
                        var tmpVar = new DictionaryActionVariable();
                        foreach (var item in (Dictionary<string, object>)change.Value)
                        {
                            tmpVar.Add(item.Key, item.Value);
                        }
                        property.SetValue(model, tmpVar);
                    }
                    else if (change.Value is Dictionary<string, string>)
                    {
                        var tmpVar = new DictionaryActionVariable();
                        foreach (var item in (Dictionary<string, string>)change.Value)
                        {
                            tmpVar.Add(item.Key, item.Value);
                        }
                        property.SetValue(model, tmpVar);
                    }
                }
                else if (propType.GenericTypeArguments.Length > 0 && typeof(CollectionActionVariable<>).IsAssignableFrom(propType.GetGenericTypeDefinition()))
                {
                    var collectionVar = property.GetValue(model);
                    var collectionType = propType.GetGenericArguments()[0];

                    // A null value leaves the collection unchanged.
                    if (change.Value != null)
                    {
                        // Strings are handled before the IEnumerable test because a string is
                        // itself enumerable and would otherwise be split into characters.
                        // SetValue(string) then decides between an expression and a bracketed
                        // list.
                        if (change.Value.GetType() == typeof(System.String))
                        {
                            ((dynamic)collectionVar).SetValue((string)change.Value);
                        }
                        else
                        {
                            // A List<T> of the element type is built so that the cast to
                            // IEnumerable<T> inside SetValue(IEnumerable) succeeds. For example,
                            // object[] { 1, 2 } bound to CollectionActionVariable<int> becomes
                            // List<int> { 1, 2 }, and a single non-enumerable value becomes a
                            // one-item list.
                            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(propType.GenericTypeArguments[0]));
                            if (typeof(IEnumerable).IsAssignableFrom(change.Value.GetType()))
                            {
                                var tmpType = change.Value.GetType();                          
                                foreach (dynamic item in (dynamic)change.Value)
                                {
                                    list.Add(item);
                                }
                            }
                            else
                            {
                                list.Add(change.Value);
                            }
                            ((dynamic)collectionVar).SetValue((IEnumerable)list);
                        }
                    }
                }
                else if (typeof(ActionVariableBase).IsAssignableFrom(propType))
                {
                    dynamic actionVar = property.GetValue(model);
                    var actionVarType = propType.GetGenericArguments()[0];
                    // Enum names are parsed ignoring case, so "high" matches a member named High.
                    // If parsing fails, including on a null value, the raw text is passed on
                    // instead whenever there is one.
                    if (actionVarType.IsEnum)
                    {
                        try
                        {
                            object val = Enum.Parse(actionVarType, change.Value.ToString(), true);
                            actionVar.SetValue(Convert.ChangeType(val, propType.GetGenericArguments()[0]));
                        }
                        catch
                        {
                            if (change.Value != null)
                            {
                                actionVar.SetValue(change.Value.ToString());
                            }
                        }
                    }
                    else if (change.Value != null && change.Value.GetType() == typeof(System.String))
                    {
                        actionVar.SetValue((string)change.Value);
                    }
                    else
                    {
                        // Other values are converted to the variable's generic argument, so a long
                        // 5 for an int variable becomes int 5.
                        actionVar.SetValue(Convert.ChangeType(change.Value, actionVarType));
                    }
                }
                else if ((property.PropertyType.IsPrimitive || property.PropertyType == typeof(string) || property.PropertyType == typeof(DateTime)))
                {
                    // The property is replaced with the value converted to its type, so "42" on an
                    // int property becomes 42.
                    property.SetValue(model, Convert.ChangeType(change.Value, propType));
                }
                else if (property.PropertyType == typeof(Dictionary<string, object>))
                {
                    // Only a JObject value is converted here, and other values leave the property
                    // unchanged.
                    if (change.Value is Newtonsoft.Json.Linq.JObject)
                    {
                        Dictionary<string, object> val = ((Newtonsoft.Json.Linq.JObject)change.Value).ToObject<Dictionary<string, object>>();
                        property.SetValue(model, val);
                    }
                }
            }
        }
    }
}
