/*
 * Request body for creating a holiday through POST /api/Holidays. It carries a date, a name, an
 * optional description and a flag for yearly recurrence, plus lists that pair door, floor, user
 * and I/O groups with time zones. Attributes on each field set length limits, forbidden characters
 * and resource keys for labels and placeholders. Validate adds a cross-field rule that at least
 * one of the four group lists must have an entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Common.Data;
using ProtectorNet.Db.Validators;
using ProtectorNet.Resources;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.HolidaysService
{
    [Route("/api/Holidays", "POST")]
    public class AddHoliday : IValidatableObject
    {
        /// <summary>
        /// Declared nullable so that Required can detect a missing date; a non-nullable DateTime
        /// would always hold a value.
        /// </summary>
        [Required]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [FieldDescription("Holiday_InitialDate_Description"), PlaceHolder("Holiday_InitialDate_PlaceHolder")]
        [Display(Name = "Holiday_InitialDate_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("The date on which the holiday will occur")]
        public DateTime? InitialDate { get; set; }

        /// <summary>
        /// The name must be between 2 and 60 characters and may not contain any of the listed
        /// punctuation characters.
        /// </summary>
        [Required]
        [StringLength(60, MinimumLength = 2)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',')]
        [FieldDescription("Holiday_Name_Description"), PlaceHolder("Holiday_Name_PlaceHolder")]
        [Display(Name = "Holiday_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public string Name { get; set; }

        /// <summary>
        /// Optional, but when present it is limited to 255 characters and to the same forbidden
        /// characters as Name.
        /// </summary>
        [StringLength(255)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',')]
        [FieldDescription("Holiday_Description_Description"), PlaceHolder("Holiday_Description_PlaceHolder")]
        [Display(Name = "Holiday_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public string Description { get; set; }

        [Required]
        [FieldDescription("Holiday_WillReoccur_Description"), PlaceHolder("Holiday_WillReoccur_PlaceHolder")]
        [Display(Name = "Holiday_WillReoccur_Label", ResourceType = typeof(ModelFieldDescriptions))]
        [Description("Sets whether this holiday will be re-occurring each year on the same date")]
        public bool WillReoccur { get; set; }

        /// <summary>
        /// Required rejects a null list but accepts an empty one; the rule that some list must have
        /// entries is in Validate.
        /// </summary>
        [Required]
        [Description("List of door groups")]
        public List<GroupInfo> DoorGroups { get; set; }

        /// <summary>
        /// Pairs a group id with one time zone id; it is used for the door, floor and user lists.
        /// </summary>
        public class GroupInfo
        {
            [Description("Id of holiday group")]
            public int Id { get; set; }
            [Description("Id of holiday timezone to be used with holiday group")]
            public int TimeZoneId { get; set; }
        }

        [Required]
        [Description("List of floor groups")]
        public List<GroupInfo> FloorGroups { get; set; }

        [Required]
        [Description("List of user groups")]
        public List<GroupInfo> UserGroups { get; set; }

        [Required]
        [Description("List of io groups")]
        public List<IOGroupInfo> IOGroups { get; set; }

        /// <summary>
        /// I/O groups carry separate time zones for inputs and for outputs, so they need their own
        /// shape.
        /// </summary>
        public class IOGroupInfo
        {
            [Description("Id of device holiday group")]
            public int Id { get; set; }
            [Description("Id of input holiday timezone to be used with holiday group")]
            public int InputTimeZoneId { get; set; }
            [Description("Id of input holiday timezone to be used with holiday group")]
            public int OutputTimeZoneId { get; set; }
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();
            // Example: empty DoorGroups, null FloorGroups, empty UserGroups and one IOGroups entry
            // give no error. If all four lists are null or empty, a single result is returned that
            // names all four members.
            if ((DoorGroups == null || DoorGroups.Count == 0) &&
                (FloorGroups == null || FloorGroups.Count == 0) &&
                (UserGroups == null || UserGroups.Count == 0) &&
                (IOGroups == null || IOGroups.Count == 0))
            {
                results.Add(new ValidationResult("Atleast one Floor, User, I/O or Door group must be selected", new[] { "DoorGroups", "FloorGroups", "UserGroups", "IOGroups" }));
            }
            return results;
        }
    }
}
