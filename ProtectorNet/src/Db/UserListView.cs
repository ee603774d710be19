/*
 * Holds one row of a user list: identity, working dates, role and feature flags, card and PIN,
 * crisis level and access groups. It is marked as a data contract, so only the members tagged
 * DataMember take part in serialization. Two values are derived on read: Name joins the last and
 * first names, and AccessGroups flattens AccessGroupsRaw into one comma-separated string. Those
 * stored parts are set through their own setters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class UserListView
    {
        private int __UserId;
        /// <summary>
        /// UserId carries a column order but no Key attribute; the Key is on CardId alone.
        /// </summary>
        [Column(Order = 1)]
        [DataMember]
        public int UserId
        {
            get { return this.__UserId; }
            set { this.__UserId = value; }
        }

        private int? __CardId;
        /// <summary>
        /// CardId is nullable even though it is marked as the Key.
        /// </summary>
        [DataMember]
        [System.ComponentModel.DataAnnotations.Key]
        public int? CardId
        {
            get { return this.__CardId; }
            set { this.__CardId = value; }
        }

        /// <summary>
        /// Name is built on each read, so "Smith" and "Ann" give "Smith, Ann". Null parts become
        /// empty text, giving ", " when both are null. It has no DataMember, so it is not
        /// serialized.
        /// </summary>
        public string Name
        {
            get { return this.LastName + ", " + this.FirstName; }
        }

        private string __FirstName;
        [DataMember]
        public string FirstName
        {
            get { return __FirstName; }
            set { __FirstName = value; }
        }

        private string __LastName;
        [DataMember]
        public string LastName
        {
            get { return __LastName; }
            set { __LastName = value; }
        }

        private DateTime? __StartWorkingDate;
        [DataMember]
        public DateTime? StartWorkingDate
        {
            get { return __StartWorkingDate; }
            set { __StartWorkingDate = value; }
        }

        private DateTime? __LastWorkingDate;
        [DataMember]
        public DateTime? LastWorkingDate
        {
            get { return __LastWorkingDate; }
            set { __LastWorkingDate = value; }
        }


        private bool __IsMaster;
        [DataMember]
        public bool IsMaster
        {
            get { return __IsMaster; }
            set { __IsMaster = value; }
        }

        private bool __IsSupervisor;
        [DataMember]
        public bool IsSupervisor
        {
            get { return __IsSupervisor; }
            set { __IsSupervisor = value; }
        }


        private bool __IsSecurity;
        [DataMember]
        public bool IsSecurity
        {
            get { return __IsSecurity; }
            set { __IsSecurity = value; }
        }

        private bool __AutoOpenerEnabled;
        [DataMember]
        public bool AutoOpenerEnabled
        {
            get { return __AutoOpenerEnabled; }
            set { __AutoOpenerEnabled = value; }
        }

        private bool __FirstCardInEnabled;
        [DataMember]
        public bool FirstCardInEnabled
        {
            get { return __FirstCardInEnabled; }
            set { __FirstCardInEnabled = value; }
        }


        private bool __CanTripleSwipe;
        [DataMember]
        public bool CanTripleSwipe
        {
            get { return __CanTripleSwipe; }
            set { __CanTripleSwipe = value; }
        }

        private string __CardNumber;
        [DataMember]
        public string CardNumber
        {
            get { return __CardNumber; }
            set { __CardNumber = value; }
        }




        private string __PinNumber;
        [DataMember]
        public string PinNumber
        {
            get { return __PinNumber; }
            set { __PinNumber = value; }
        }


        /// <summary>
        /// AccessGroupsRaw has no DataMember, so only the joined AccessGroups form is serialized.
        /// </summary>
        private List<string> __AccessGroupsRaw;
        public List<string> AccessGroupsRaw
        {
            get { return __AccessGroupsRaw; }
            set { __AccessGroupsRaw = value; }
        }

        [DataMember]
        public string AccessGroups
        {
            get
            {
                // A null list gives null, an empty list gives "", and { "A", "B" } gives "A,B".
                // Group names that contain commas cannot be told apart after the join.
                if (AccessGroupsRaw != null)
                {
                    return string.Join(",", AccessGroupsRaw.ToArray());
                }
                else
                {
                    return null;
                }
            }
        }
        
        private string __CrisisLevel;
        [DataMember]
        public string CrisisLevel
        {
            get { return __CrisisLevel; }
            set { __CrisisLevel = value; }
        }
    }
}
