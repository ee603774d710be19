/*
 * Defines a customer-owned custom field for users: its name, an optional format string, whether it
 * is mandatory, its type, its sort position, whether it appears in monitoring and an optional LDAP
 * field it maps to. Per-user values hang off FieldValues through UserDescriptionFieldValue, and
 * selectable choices hang off FieldOptions. Deletion is soft: DeletedOn is set and Deleted derives
 * from it. Both constructors start the two collections empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.Resources;

namespace ProtectorNet.Db
{
	[DataContract]
	public class UserDescriptionField : ISoftDeletable,IActor,IBelongToACustomer
	{
		

		[Key]
		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// Required rejects an empty name, so the effective length is 1 to 60. This forbidden set
		/// differs from the one on User names: it adds '?' and leaves out both parentheses and the
		/// colon.
		/// </summary>
		[Required]
		[StringLength(60)]
		[DataMember]
		[MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
		[FieldDescription("UserDescriptionField_Name_Description")]
		[PlaceHolder("UserDescriptionField_Name_PlaceHolder")]
		[Display(Name = "UserDescriptionField_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding] 

		public string Name { get; set; }

		[StringLength(128)]
		[DataMember]
		[FieldDescription("UserDescriptionField_FormatString_Description")]
		[PlaceHolder("UserDescriptionField_FormatString_PlaceHolder")]
		[Display(Name = "UserDescriptionField_FormatString_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding] 

		public string FormatString { get; set; }

		[DataMember]
		[FieldDescription("UserDescriptionField_Mandatory_Description")]
		[Display(Name = "UserDescriptionField_Mandatory_Label", ResourceType = typeof(ModelFieldDescriptions))]
		[SupportsModelBinding] 

		public bool Mandatory { get; set; }

		[DataMember]
		[FieldDescription("UserDescriptionField_Type_Description")]
		[SupportsModelBinding] 
		public UserDescriptionType Type { get; set; }

		[DataMember]
		[SupportsModelBinding] 
		public int SortOrder { get; set; }

		[DataMember]
		[FieldDescription("UserDescriptionField_AppearsInMonitoring_Description")]
		[Display(Name = "UserDescriptionField_AppearsInMonitoring_Label")]
		[SupportsModelBinding] 
		public bool AppearsInMonitoring { get; set; }
	
		/// <summary>
		/// True whenever DeletedOn has any value. It is not mapped to a column and not serialized.
		/// </summary>
		[NotMapped]
		[IgnoreDataMember]
		public bool Deleted
		{
			get
			{
				if (!DeletedOn.HasValue)
				{
					return false;
				}
				
				return true;
			}
		}

		[DataMember]
		public DateTime? DeletedOn { get; set; }

		/// <summary>
		/// Row version for optimistic concurrency, so a save made against a stale copy raises a
		/// concurrency exception.
		/// </summary>
		[ConcurrencyCheck]
		[Timestamp]
		public byte[] TimeStamp { get; set; }

		
		[DataMember]
		[SupportsModelBinding] 
		public string MappedToLDAPField { get; set; }


		[Required]
		[DisplayName("Customer")]
		[ForeignKey("Customer")]
		[DataMember]
		public int CustomerId { get; set; }

		[IgnoreDataMember]
		public virtual Customer Customer { get; set; }

		[IgnoreDataMember]
		public virtual ICollection<UserDescriptionFieldValue> FieldValues { get; set; }

		/// <summary>
		/// FieldOptions is a data member and travels with the field when serialized, while
		/// FieldValues is excluded, so per-user values are not sent along.
		/// </summary>
		[DataMember]
		public virtual ICollection<UserDescriptionFieldOption> FieldOptions { get; set; }

        public UserDescriptionField(int customerId, string name)
        {
            CustomerId = customerId;
            Name = name;
				  FieldValues = new List<UserDescriptionFieldValue>();
				  FieldOptions = new List<UserDescriptionFieldOption>();
        }

        /// <summary>
        /// Used when no customer or name is supplied, which leaves CustomerId at 0 and Name null
        /// until set.
        /// </summary>
        protected UserDescriptionField()
        {
        	FieldValues = new List<UserDescriptionFieldValue>();
			FieldOptions = new List<UserDescriptionFieldOption>();
        }
		
    }
}
