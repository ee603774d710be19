/*
 * Holds a customer-owned security level: a name, a level from 0 to 15, a disabled switch and a
 * door mode. The door mode lives in one private int field that two properties share. DoorState
 * offers it as an enum but is neither stored nor serialized. DoorStateVal offers it as an int
 * mapped to column "DoorState", so writing either property changes what the other returns.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Common.Data;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using ProtectorNet.Resources;
using ServiceStack.DataAnnotations;
using AliasAttribute = ServiceStack.DataAnnotations.AliasAttribute;
using SsIgnore = ServiceStack.DataAnnotations.IgnoreAttribute;
using ForeignKeyAttribute = System.ComponentModel.DataAnnotations.Schema.ForeignKeyAttribute;

namespace ProtectorNet.Db
{
	[Serializable]
	[ServiceStack.DataAnnotations.Alias("SecurityLevels")]
	public class SecurityLevel
		: IDisplayable, IActor, IBelongToACustomer
	{
		[Key]
		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// Must be at most 32 characters, shorter than Reader's 60, and free of every listed
		/// symbol.
		/// </summary>
		[Required]
		[StringLength(32)]
		[DataMember]
		[MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("SecurityLevel_Name_Description")]
        [PlaceHolder("SecurityLevel_Name_PlaceHolder")]
        [Display(Name = "SecurityLevel_Name_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
        public string Name { get; set; }

		[StringLength(255)]
		[DataMember]
		[MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("SecurityLevel_Description_Description")]
        [PlaceHolder("SecurityLevel_Description_PlaceHolder")]
        [Display(Name = "SecurityLevel_Description_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
        [SupportsModelBinding]
        public string Description { get; set; }

		/// <summary>
		/// Valid levels are 0 to 15. This property is not marked bindable.
		/// </summary>
		[DataMember]
		[Range(0, 15)]
        [FieldDescription("SecurityLevel_Level_Description")]
        [PlaceHolder("SecurityLevel_Level_PlaceHolder")]
        [Display(Name = "SecurityLevel_Level_Label", ResourceType = (typeof(ModelFieldDescriptions)))]        
        public int Level { get; set; }

		[IgnoreDataMember]
		[Bindable(false)]
		[Ignore]
		public virtual Customer Customer { get; set; }

		[Required]
		[DisplayName("Customer")]
		[ForeignKey("Customer")]
		[DataMember]
		[Bindable(false)]
		public int CustomerId { get; set; }

		/// <summary>
		/// The parameterless constructor assigns nothing, so this starts false. The parameterised
		/// constructor defaults it to true.
		/// </summary>
		[Required]
		[DefaultValue(false)]
        [FieldDescription("SecurityLevel_Disabled_Description")]
        [PlaceHolder("SecurityLevel_Disabled_PlaceHolder")]
        [Display(Name = "SecurityLevel_Disabled_Label", ResourceType = (typeof(ModelFieldDescriptions)))]
		[SupportsModelBinding]
		public bool Disabled { get; set; }

		[ConcurrencyCheck]
		[Timestamp]
		public byte[] TimeStamp { get; set; }

		/// <summary>
		/// Single backing store shared by DoorState and DoorStateVal.
		/// </summary>
		private int doorState;

		[IgnoreDataMember]
		[NotMapped]
		[Ignore]
		public DoorTimeZoneMode DoorState
		{
			get
			{
				return (DoorTimeZoneMode) doorState;
			}
			set
			{
				doorState = (int) value;
			}
		}

		/// <summary>
		/// The setter is protected, so outside code changes the value through DoorState. For
		/// example, assigning a mode there makes this return that mode's int value.
		/// </summary>
		[Required]
		[DisplayName("DoorState")]
		[Column("DoorState")]
		[DataMember]
		[SupportsModelBinding]
		public int DoorStateVal
		{
			get
			{
				return doorState;
			}
			protected set
			{
				doorState = value;
			}
		}

		public SecurityLevel()
		{
		}

		/// <summary>
		/// Assigns the mode through DoorState, which writes the shared field. Disabled is true
		/// unless the caller passes false.
		/// </summary>
		public SecurityLevel(int level, string name, string desription, DoorTimeZoneMode mode, bool disabled = true)
		{
			Level = level;
			Name = name;
			Description = desription;
			DoorState = mode;
	        Disabled = disabled;
		}
	}
}
