/*
 * Maps one selectable option of a user description field: a required name of at most 256
 * characters and the id of the field it belongs to. Only the id is serialized, not the field
 * itself.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
	/// <summary>
	/// One choice of a dropdown custom field.
	/// </summary>
	[DataContract]
	public class UserDescriptionFieldOption : IActor
	{
		[Key]
		[DataMember]
		public int Id { get; set; }

		[Required]
		[StringLength(256)]
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		[ForeignKey("DescriptionField")]
		public int DescriptionFieldId { get; set; }

		[IgnoreDataMember]
		public virtual UserDescriptionField DescriptionField { get; set; }
	}
}
