// Stands in for ServiceStack v3 ServiceStack.DataAnnotations: OrmLite's mapping markers.
using System;

namespace ServiceStack.DataAnnotations
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field)]
	public class AliasAttribute : Attribute
	{
		public AliasAttribute(string name)
		{
			this.Name = name;
		}

		public string Name { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class IgnoreAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class AutoIncrementAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
	public class IndexAttribute : Attribute
	{
		public IndexAttribute()
		{
		}

		public IndexAttribute(bool unique)
		{
			this.Unique = unique;
		}

		public bool Unique { get; set; }
	}
}
