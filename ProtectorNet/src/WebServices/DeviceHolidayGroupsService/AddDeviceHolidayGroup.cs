/*
 * Declares the request body for creating holiday device groups. One POST carries a name, an
 * optional description and a list of partitions. DeviceHolidayGroupsService.Post turns it into one
 * HolidayIOGroup per listed partition and saves them all together or not at all.
 */
using ProtectorNet.Db;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.ServiceHost;
using ProtectorNet.WebServices.DeviceHolidayGroupsService;
using ProtectorNet.WebServices.Filters;
using ProtectorNet.WebServices.Validators;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.DeviceHolidayGroupsService
{
    /// <summary>
    /// Name is required and limited to 255 characters, Description is optional up to 4096, and
    /// PartitionIds must be present. The attributes also drive each form field, its label and its
    /// prompt. Name uniqueness is not checked here: Post rejects the request when any chosen
    /// partition already has a live group with the same name, ignoring case.
    /// </summary>
    [Route(RestPaths.AddDeviceHolidayGroup, RestMethods.POST)]
    [Route(RestPaths.AddDeviceHolidayGroupByPerm, RestMethods.POST)]
    /// <summary>
    /// AddDeviceHolidayGroup
    /// </summary>
    public class AddDeviceHolidayGroup 
    {
        /// <summary>
        /// Gets or sets name
        /// </summary>
        [Required]
        [StringLength(255)]
        [Type(Name = "Name")]
        [Display(Description="A unique name for the Holiday Device Group. This can be up to 255 characters")]
        [Input(Id = "HolidayGroupName", Class = "text_field", Validate = true)]
        public string Name { get; set; }


        /// <summary>
        /// Gets or sets Description
        /// </summary>
        [StringLength(4096)]
        [Type(Name = "Description")]
        [Display(Description = "A description of why this Holiday Device Group is needed", Prompt="Optional")]
        [Input(Label = false, Id = "HolidayGroupDescription", Class = "text_field description", Validate = true, DisplayTextArea = true)]
        public string Description { get; set; }


        /// <summary>
        /// Gets or sets PartitionIds
        /// </summary>
        [Type(Name = "Partition", Enumfrom = "Partition")]
        [Required(ErrorMessage = "Partition is required")]
        [MultiSelect(Sortable = false, Size = 10)]
        [Display(Description = "The partition that will be able to use this Holiday Device Group. You will be able to create one Holiday Device Group per Holiday Group per partition")]
        [Input(Label = false, Id = "Period_Partition", Class = "select MultiSelect", Validate = true)]
        public int[] PartitionIds { get; set; }
    }
}
