/*
 * Attaches display text to an action. Each given string is treated as a resource key, and the
 * string itself is the fallback.
 */
using System;
using ProtectorNet.Resources;

namespace ProtectorNet.Linking
{
	public class ActionDescriptionAttribute: Attribute
	{
		public string Explanation { get; set; }

		public string Description { get; set; }

		public ActionDescriptionAttribute(string description, string explanation = null, bool skipResourceLookup = false)
		{
			if (!string.IsNullOrEmpty(explanation))
			{
				// With skipResourceLookup set, or when the lookup finds nothing, the literal text
				// is kept. Null or empty input leaves the property null.
				var resource = !skipResourceLookup ? LinkingResources.ResourceManager.GetString(explanation) : null;
				Explanation = string.IsNullOrEmpty(resource) ? explanation : resource;
			}

			if (!string.IsNullOrEmpty(description))
			{
				var resource = !skipResourceLookup ? LinkingResources.ResourceManager.GetString(description) : null;
				Description = string.IsNullOrEmpty(resource) ? description : resource;
			}
		}
	}
}
