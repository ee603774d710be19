using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// The rows of one panel table. Validate checks the whole table before it is formatted;
    /// a result of ValidationResult.Success (null) means the check passed.
    /// </summary>
    public abstract class TableCollection<T> : List<T>, IValidatableObject where T : IValidatableObject
    {
        protected TableCollection()
        {
        }

        protected TableCollection(IEnumerable<T> data)
            : base(data)
        {
        }

        public IEnumerable<T> Data
        {
            get { return this; }
        }

        public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return ValidateChildObjects();
        }

        /// <summary>
        /// The rows in the order they are written to the panel.
        /// </summary>
        public abstract IOrderedEnumerable<T> AsOrdered();

        protected ValidationResult ValidateMaxCapacity(int maxRows)
        {
            if (this.Count > maxRows)
            {
                return new ValidationResult(String.Format("The table has {0} rows; at most {1} are allowed", this.Count, maxRows));
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Each row's attributes and its own Validate.
        /// </summary>
        protected IEnumerable<ValidationResult> ValidateChildObjects()
        {
            var results = new List<ValidationResult>();
            foreach (var row in this)
            {
                Validator.TryValidateObject(row, new ValidationContext(row), results, true);
            }
            return results;
        }

        protected ValidationResult ValidateColumnShouldbeConsistent<TV>(string columnName, Func<T, TV> column, TV expected)
        {
            if (this.Any(a => !EqualityComparer<TV>.Default.Equals(column(a), expected)))
            {
                return new ValidationResult(String.Format("{0} must be {1} in every row", columnName, expected), new[] { columnName });
            }
            return ValidationResult.Success;
        }
    }
}
