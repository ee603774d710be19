namespace ProtectorNet.Linking.Actions
{    
    /// <summary>
    /// Defines if an action variable supports binding
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class SupportsBindingAttribute : System.Attribute
    {        
        /// <summary>
        /// Initializes a new instance of the <see cref="SupportsBindingAttribute" /> class. 
        ///  parameter supports binding
        /// </summary>
        public SupportsBindingAttribute() { }        
    }
}
