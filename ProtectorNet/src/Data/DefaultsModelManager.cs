using ProtectorNet.Db;
using System.ComponentModel;
using System.Linq;
 
namespace ProtectorNet.Data
{
    /// <summary>
    /// This class contains a method that loads all default values from a 
    /// DefaultAttribute on a Model into location where dependancy injection
    /// is not needed to access db instances.
    /// </summary>
    public static class DefaultsModelManager
    {

        /// <summary>
        /// Uses reflection to define property values for a provided model
        /// based on a DefaultValueAttribute if it is set on the model's properties
        /// </summary>
        /// <typeparam name="T">The type of the model</typeparam>
        /// <param name="model">An instance of the model</param>
        public static void SetToDefaults<T>(T model) where T : ISupportDefaultValues
        {
            // Only public instance properties of the static type T are visited, so properties
            // declared on a subclass are skipped when T is a base type. Every
            // DefaultValueAttribute found is applied in turn, so a property carrying several ends
            // up with the last one's value. A value whose type does not match the property makes
            // SetValue throw.
            typeof(T)
               .GetProperties()
               .Cast<System.Reflection.PropertyInfo>()
               .Where(prop => prop.GetCustomAttributes(typeof(DefaultValueAttribute), true).Count() > 0)
               .SelectMany(
                   prop => prop.GetCustomAttributes(typeof(DefaultValueAttribute), true).Cast<DefaultValueAttribute>(),
                   (prop, defAttr) => new { Property = prop, DefaultAttr = defAttr })
               .ToList()
               .ForEach(a => { a.Property.SetValue(model, a.DefaultAttr.Value, null); return;   });
              
        }
    }
}
