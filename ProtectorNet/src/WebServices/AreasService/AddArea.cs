/*
 * Request for creating an area under a site. The target site comes from the route and the name and
 * description come from the body, each held to the length and character rules in its attributes.
 * AreaDefinition is a small id, name and site triple.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Common.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.Validators;
using ProtectorNet.Resources;
using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.AreasService
{
    [Route("/api/Sites/{SiteId}/Areas", "POST")]
    public class AddArea
    {
        /// <summary>
        /// Declared int? so that a request with no site value fails Required rather than quietly
        /// becoming 0.
        /// </summary>
        [Required]
        [Description("Unique id of the associated site")]
        public int? SiteId { get; set; }

        /// <summary>
        /// Must be 2 to 64 characters. Unlike the administrator name fields, it allows '(', ')' and
        /// ':'.
        /// </summary>
        [Required]
        [StringLength(64, MinimumLength = 2)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("Area_Name_Description")]
        [PlaceHolder("Area_Name_PlaceHolder")]
        [Display(Name = "Area_Name_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public string Name { get; set; }

        /// <summary>
        /// Optional, with no minimum length, up to 255 characters.
        /// </summary>
        [StringLength(255)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription("Area_Description_Description")]
        [PlaceHolder("Area_Description_PlaceHolder")]
        [Display(Name = "Area_Description_Label", ResourceType = typeof(ModelFieldDescriptions))]
        public string Description { get; set; }
    }

    public class AreaDefinition
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int SiteId { get; set; }
    }
}
