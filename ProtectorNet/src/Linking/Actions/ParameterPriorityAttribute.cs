namespace ProtectorNet.Linking.Actions
{
    /// <summary>
    /// Defines a priority setting for properties of an action Parameters
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class ParameterPriorityAttribute : System.Attribute
    {
        /// <summary>
        /// Gets or sets the priority of the parameter
        /// Priority 1 -> Most important
        /// Priority 2 -> Important
        /// Priority 3-9 -> less and less important
        /// Priority 10 and more -> not important at all
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether parameter is visible
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether parameter requires a value
        /// </summary>
        public bool RequiresValue { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterPriorityAttribute" /> class. invisible parameter with no priority
        /// </summary>
        public ParameterPriorityAttribute() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterPriorityAttribute" /> class.
        /// </summary>
        /// <param name="priority">Parameter's priority</param>
        /// <param name="visible">True if parameter is visible</param>
        public ParameterPriorityAttribute(int priority, bool visible = false)
        {                        
            // Lower numbers mean more important. The parameterless constructor leaves Priority at
            // 0 and Visible false.
            this.Priority = priority;
            this.Visible = visible;
        }
    }
}
