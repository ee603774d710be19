using System;
using ProtectorNet.Resources;

namespace ProtectorNet.Common.Data
{
    /// <summary>
    /// Help text of a model field: the ModelFieldDescriptions text for the key, or the key itself
    /// when the resources hold no text for it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class FieldDescriptionAttribute : Attribute
    {
        public FieldDescriptionAttribute(string descriptionKey)
        {
            if (!String.IsNullOrEmpty(descriptionKey))
            {
                var localized = ModelFieldDescriptions.ResourceManager.GetString(descriptionKey);
                Description = String.IsNullOrEmpty(localized) ? descriptionKey : localized;
            }
        }

        public string Description { get; set; }
    }

    /// <summary>
    /// Placeholder shown in an empty field: the ModelFieldDescriptions text for the key, or the
    /// key itself when the resources hold no text for it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PlaceHolderAttribute : Attribute
    {
        public PlaceHolderAttribute(string key)
        {
            if (!String.IsNullOrEmpty(key))
            {
                var localized = ModelFieldDescriptions.ResourceManager.GetString(key);
                Value = String.IsNullOrEmpty(localized) ? key : localized;
            }
        }

        public string Value { get; set; }
    }

    /// <summary>
    /// The text a panel shows for an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LabeledOnPanelAsAttribute : Attribute
    {
        public LabeledOnPanelAsAttribute(string label)
        {
            Label = label;
        }

        public string Label { get; set; }
    }
}
