using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Db.Validators
{
    /// <summary>
    /// Runs the Required check on this property only when the named property currently holds the
    /// desired value, or, without a desired value, any non-empty value. In every other case it
    /// succeeds.
    /// </summary>
    public class RequiredIfAttribute : RequiredAttribute
    {
        private string PropertyName { get; set; }
        private object DesiredValue { get; set; }

        public RequiredIfAttribute(string propertyName, object desiredvalue)
        {
            PropertyName = propertyName;
            DesiredValue = desiredvalue;
        }

        public RequiredIfAttribute(string propertyName)
        {
            PropertyName = propertyName;
            DesiredValue = null;
        }

        protected override ValidationResult IsValid(object value, ValidationContext context)
        {
            var instance = context.ObjectInstance;
            var type = instance.GetType();
            // The name is looked up on the runtime type of the validated object. A name that does
            // not exist there makes GetProperty return null, and this line throws.
            var proprtyvalue = type.GetProperty(PropertyName).GetValue(instance, null);
            // Without a desired value the check runs once the named property holds a non-empty
            // value, e.g. a reply address once an SMTP host is given.
            if (DesiredValue == null && proprtyvalue != null && proprtyvalue.ToString() != "")
            {
                return base.IsValid(value, context);
            }

            // Values are compared by ToString, so the number 1 and the string "1" match.
            if (DesiredValue != null && proprtyvalue != null && proprtyvalue.ToString() == DesiredValue.ToString())
            {
                return base.IsValid(value, context);
            }

            return ValidationResult.Success;
        }
    }
}
