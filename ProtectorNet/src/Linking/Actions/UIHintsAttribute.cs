namespace ProtectorNet.Linking.Actions
{
    /// <summary>
    /// The UI hints attribute used to give hint for clients on how to render the Input
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class UIHintsAttribute : System.Attribute
    {
        /// <summary>
        /// A hint indicating action variable only (no input boxes)
        /// </summary>
        public const string VariableOnly = "variableonly";

        /// <summary>
        /// A hint indicating phone number input box
        /// </summary>
        public const string PhoneNumber = "phone";

        /// <summary>
        /// A hint indicating password input box
        /// </summary>
        public const string Password = "password";

        /// <summary>
        /// A hint indicating text area box
        /// </summary>
        public const string TextArea = "textarea";

        /// <summary>
        /// A hint indicating foreign key and the client may list(search by) the available options
        /// </summary>
        public const string ForeignKey = "foreignkey";

        /// <summary>
        /// A hint indicating the string input box  is a link
        /// </summary>
        public const string URL = "url";

        /// <summary>
        /// A hint indicating single Email address
        /// </summary>
        public const string EmailAddress = "email";

        /// <summary>
        /// A hint indicating multiple comma separated email addresses
        /// </summary>
        public const string MultiEmailAddresses = "emails";

        /// <summary>
        /// A hint indicating IP address
        /// </summary>
        public const string IPAddress = "ip";

        /// <summary>
        /// A hint indicating mac machine address
        /// </summary>
        public const string MacAddress = "mac";

        /// <summary>
        /// A hint indicating (Time in seconds)
        /// </summary>
        public const string Seconds = "seconds";

        /// <summary>
        /// A hint indicating (Time in milliseconds)
        /// </summary>
        public const string MilliSeconds = "mseconds";

        /// <summary>
        /// A hint indicating (Time in minutes)
        /// </summary>
        public const string Minutes = "minutes";

        /// <summary>
        /// A hint indicating Yes/No input
        /// </summary>
        public const string Flag = "flag";

        /// <summary>
        /// A hint indicating any valid value can be supplied
        /// </summary>
        public const string Any = "any";

        /// <summary>
        /// Gets or sets hints
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> Hints { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UIHintsAttribute" /> class.
        /// </summary>
        /// <param name="hints">Hints</param>
        public UIHintsAttribute(params string[] hints)
        {            
            // The hints are copied into a new list, so later changes to the caller's array do not
            // affect the attribute. Passing null explicitly would make the List constructor throw.
            this.Hints = new System.Collections.Generic.List<string>(hints);
        }
    }
}
