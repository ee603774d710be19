using System;
using ProtectorNet.Resources;

namespace ProtectorNet.Linking.Actions
{
	/// <summary>
	/// This attribute is added to an action class to specify a Warning message which user see in client UI.
	/// </summary>
	[AttributeUsage( AttributeTargets.Class)]
	public class ActionWarningAttribute : Attribute
	{
		public ActionWarningAttribute( string message, bool skipResourceLookup = false )
		{
			// The text is first treated as a resource key for the current UI culture. When no
			// resource is found, or skipResourceLookup is set, the text itself is used. Null or
			// empty text leaves WarningMessage null.
			if ( !String.IsNullOrEmpty( message ) )
			{
				var localizedName = skipResourceLookup ? null : LinkingResources.ResourceManager.GetString( message );
				WarningMessage = String.IsNullOrEmpty( localizedName ) ? message : localizedName;
			}
		}

		public string WarningMessage { get; set; }
	}

	/// <summary>
	/// This attribute is added to an action property to specify a placeholder value which user see in client UI if no value is set by him.
	/// </summary>
	[AttributeUsage( AttributeTargets.Property )]
	public class ActionPlaceHolderAttribute : Attribute
	{
		public ActionPlaceHolderAttribute( string value, bool skipResourceLookup = false )
		{
			// Uses the same lookup rule as the warning attribute: resource key first, then the
			// literal text. Empty text leaves Value null.
			if ( !String.IsNullOrEmpty( value ) )
			{
				var localizedName = skipResourceLookup ? null : LinkingResources.ResourceManager.GetString( value );
				Value = String.IsNullOrEmpty( localizedName ) ? value : localizedName;
			}
		}

		public string Value { get; set; }

	}

	/// <summary>
	/// This attribute is added to an action class to specify a Category value which is used to group actions in client UI.
	/// </summary>
	[AttributeUsage( AttributeTargets.Class)]
	public class ActionCategoryAttribute : Attribute
	{
		public ActionCategoryAttribute( string category, bool skipResourceLookup = false )
		{
			// Uses the same lookup rule: resource key first, then the literal text. Empty text
			// leaves Category null.
			if ( !String.IsNullOrEmpty( category ) )
			{
				var localizedName = skipResourceLookup ? null : LinkingResources.ResourceManager.GetString( category );
				Category = String.IsNullOrEmpty( localizedName ) ? category : localizedName;
			}
		}

		public string Category { get; set; }

	}
}
