using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices
{
    /// <summary>
    /// Base Class for Paged Requests
    /// </summary>
    public abstract class GenericPagedRequest<T> : IPagedRequest<T>
    {
        private string orderBy;

        /// <summary>
        /// Current Page Number Starting from 1
        /// </summary>
        [Description("Current Page Number Starting from 1")]
        public int PageNumber { get; set; }
        /// <summary>
        /// Numbers of Records Per Page
        /// </summary>
        [Description("Numbers of Records Per Page")]
        [Range(0, 500)]
        public int PerPage { get; set; }
        /// <summary>
        /// Column to Order By (Optional)
        /// </summary>
        [Description("Column to Order By (Optional)")]
        public string OrderBy
        {
            get { return orderBy; }
            // Setting OrderBy always rebuilds OrderByDefintion, so a later direct assignment to
            // that list is overwritten the next time OrderBy is set.
            set
            {
                orderBy = value;

                OrderByDefintion = UpdateOrderByDefinition(value);
            }
        }

        /// <summary>
        /// Custom Advanced ordering
        /// </summary>
        [Description("Custom Advanced ordering")]
        public List<OrderByDefinition> OrderByDefintion { get; set; }

        /// <summary>
        /// Query Filter
        /// </summary>
        [Description("Query Filter")]
        public string Filter { get; set; }

        /// <summary>
        /// Parses and updates the order by value into the OrderByDefinitions List
        /// </summary>
        protected List<OrderByDefinition> UpdateOrderByDefinition(string value)
        {
            var returnedVal = new List<OrderByDefinition>();

            // Null or empty input gives an empty list, never null.
            if (string.IsNullOrEmpty(value))
                return returnedVal;

            // Accepts a comma separated list such as "Name desc, Id", which yields Name descending
            // then Id ascending.
            foreach (var item in value.Split(','))
            {
                // Only the first space splits column from direction; a double space makes parts[1]
                // empty, which falls through to ascending.
                var parts = item.Trim().Split(' ');
                if (parts.Length == 1)
                {
                    returnedVal.Add(new OrderByDefinition(OrderByDirection.Asc, parts[0].Trim()));
                }
                else
                {
                    // Any word other than "Desc" in any case, including "Asc" or a typo, means
                    // ascending; 1 and 0 are taken as the OrderByDirection values.
                    var direction = (OrderByDirection)(parts[1].Equals("Desc", System.StringComparison.CurrentCultureIgnoreCase) ? 1 : 0);
                    returnedVal.Add(new OrderByDefinition(direction, parts[0].Trim()));
                }
            }
            return returnedVal;
        }
    }
}
