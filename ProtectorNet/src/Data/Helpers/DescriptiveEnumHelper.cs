using System.ComponentModel;
using ProtectorNet.Notifications;

namespace ProtectorNet.Data.Helpers
{
    /// <summary>
    /// Extension methods for reading attributes set on enum values
    /// </summary>
    public static class DescriptiveEnumHelper
    {
        /// <summary>
        /// Gets the hex color mapped to an enum value, or the value's name if none is mapped
        /// </summary>
        public static string GetColorValueForEnum<T>(this object value)
        {
            // Throws NullReferenceException when value is not a member of T, because GetField
            // returns null. The generic overloads below check for that and return null instead.
            var attributes = (MappedToColorAttribute[])typeof(T).GetField(value.ToString()).GetCustomAttributes(typeof(MappedToColorAttribute), false);
            if (attributes.Length == 0) return value.ToString();
            return attributes[0].ColorHex;
        }

        /// <summary>
        /// Gets the description of an enum value, or the value's name if it has none.
        /// Returns null if the value is not a member of the enum
        /// </summary>
        public static string GetDescriptionForEnum<T>(this object value)
        {
            // value.ToString() must equal the field name, so combined flags such as "A, B" match
            // no field and return null.
            var field = typeof(T).GetField(value.ToString());
            if (field == null) return null;

            var attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0) return value.ToString();
            return attributes[0].Description;
        }

        /// <summary>
        /// Gets the notification category name set on an enum value, or null if there is none
        /// </summary>
        public static string GetNotificationCategoryAttribute<T>(this object value)
        {
            var field = typeof(T).GetField(value.ToString());
            if (field == null) return null;

            var attributes = (NotificationCategoryAttribute[])field.GetCustomAttributes(typeof(NotificationCategoryAttribute), false);
            if (attributes.Length == 0) return null;
            return attributes[0].CategoryName;
        }

        /// <summary>
        /// Gets the description of an enum value using its own type, or the value's name if it has none
        /// </summary>
        public static string GetDescriptionForEnum(this object value)
        {
            // Uses the runtime type of value, so it works without a type argument but throws on
            // null or on an undefined numeric value.
            var attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0) return value.ToString();
            return attributes[0].Description;
        }

        /// <summary>
        /// Gets the category of an enum value, or the value's name if it has none.
        /// Returns null if the value is null or not a member of the enum
        /// </summary>
        public static string GetCategoryForEnum<T>(this object value)
        {
            // This is the only generic overload that checks for null; the others throw on null.
            if (value == null) return null;

            var field = typeof(T).GetField(value.ToString());
            if (field == null) return null;

            var attributes = (CategoryAttribute[])field.GetCustomAttributes(typeof(CategoryAttribute), false);
            if (attributes.Length == 0) return value.ToString();
            return attributes[0].Category;
        }
    }
}
