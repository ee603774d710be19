/*
 * Holds one user's value for one custom field. The composite key, DescriptionFieldId then UserId,
 * allows at most one value per user per field, and each value is non-empty and at most 256
 * characters.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
	[DataContract]
	public class UserDescriptionFieldValue
	{
		[Required]
		[StringLength(256)]
		[DataMember]
		public string Value { get; set; }

		/// <summary>
		/// Always the empty string, since it has no setter and reads no state.
		/// </summary>
		public string Name { get { return string.Empty; } }

		[Required]
		[DisplayName("DescriptionField")]
		[ForeignKey("DescriptionField")]
		[DataMember]
		[Key]
		[Column(Order = 1)]
		public int DescriptionFieldId { get; set; }

		[IgnoreDataMember]
		public virtual UserDescriptionField DescriptionField { get; set; }

		[Required]
		[DisplayName("User")]
		[ForeignKey("User")]
		[DataMember]
		[Key]
		[Column(Order = 2)]
		public int UserId { get; set; }

		[IgnoreDataMember]
		public virtual User User { get; set; }

    }
}
