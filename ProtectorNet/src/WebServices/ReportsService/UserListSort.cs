/*
 * Describes how to sort a user list: which property to sort on and in which direction. A new
 * instance sorts ascending, since Asc is the enum's first value, 0.
 */
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices.ReportsService
{
    public class UserListSort
    {
        private UserListSortDirection __Direction;
        public UserListSortDirection Direction
        {
            get { return this.__Direction; }
            set { this.__Direction = value; }
        }

        /// <summary>
        /// PropertyName is a plain string and is not checked here against any property names.
        /// </summary>
        private string __PropertyName;
        public string PropertyName
        {
            get { return this.__PropertyName; }
            set { this.__PropertyName = value; }
        }

        public enum UserListSortDirection
        {
            Asc,
            Desc
        }
    }
}
