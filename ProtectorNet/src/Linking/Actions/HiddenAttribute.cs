/*
 * Marker attribute for properties; it holds no data of its own.
 */
using System;

namespace ProtectorNet.Linking.Actions
{
	[AttributeUsage(AttributeTargets.Property)]
	public class HiddenAttribute : Attribute
	{
	}
}
