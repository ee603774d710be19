/*
 * Two attribute types attach an optional name and a description to a service and to a service
 * method. Both hold them as plain settable strings, filled either through constructor arguments or
 * named property syntax where the attribute is applied.
 */
using System;

namespace ProtectorNet {
    public class ServiceMethodDescriptionAttribute : Attribute {
        public string Name {get;set;}
        public string Description {get;set;}
        public ServiceMethodDescriptionAttribute() {}

        /// <summary>
        /// With a single argument the text becomes the description, and Name stays null.
        /// </summary>
        public ServiceMethodDescriptionAttribute(string description) {
            Description = description;
        }

        public ServiceMethodDescriptionAttribute(string name, string description) {
            Name = name;
            Description = description;
        }
    }
	
    public class ServiceDescriptionAttribute : Attribute {
        public string Name { get; set; }
        public string Description { get; set; }
        public ServiceDescriptionAttribute() {}
        
		public ServiceDescriptionAttribute(string description) {
            Description = description;
        }
		
        public ServiceDescriptionAttribute(string name, string description) {
            Name = name;
            Description = description;
        }
    }
}
