/*
 * Request and response models for a ServiceStack panels API: a PUT body carrying a panel's relay
 * and input configuration, a door-add model, requests to list and delete unknown panels, and a
 * paged query for unmanaged door inputs with its response. Only UpdateIO holds real logic. Its
 * Validate collects every rule failure instead of stopping at the first one. It checks per-panel
 * counts, then each input's and relay's own Validate, then the aux-specific rules.
 * ValidateAuxInput resolves targeted outputs against the Relays list of the same request.
 */
namespace ProtectorNet.WebServices.PanelsService
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Security;
    using CommServer;
    using Common;
    using Db;
    using ServiceStack.Common.Web;
    using ServiceStack.ServiceHost;
    using ServiceStack.ServiceInterface;
    using ServiceStack.ServiceInterface.ServiceModel;

    /// <summary>
    /// ServiceStack fills PanelId from the {PanelId} path segment; Relays and Inputs come from the
    /// body.
    /// </summary>
    [Route("/api/Panels/{PanelId}/IO", "PUT")]
    public class UpdateIO : IValidatableObject
    {
        [Description("Relay Configuration")]
        public List<IORelayConfiguration> Relays { get; set; }

        [Description("Input Configuration")]
        public List<IOInputConfiguration> Inputs { get; set; }

        [Description("Panels unique identifier")]
        public int PanelId { get; set; }


        /// <summary>
        /// Both lists start empty so the enumerations in Validate do not fail when the body leaves
        /// a list out.
        /// </summary>
        public UpdateIO()
        {
            Relays = new List<IORelayConfiguration>();
            Inputs = new List<IOInputConfiguration>();
        }

        /// <summary>
        /// An empty result means the request is valid; callers get every failure at once rather
        /// than only the first.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            // Two or more such inputs add a single error, not one error per extra input.
            if (Inputs.Where(a => a.InputUsage == IOInputUsage.External_Alarm_Status).Count() > 1)
            {
                results.Add(new ValidationResult(string.Format("More then one External Alarm Status input is not allowed per panel")));
            }

            // Any input with this usage rejects the panel, because the rule forbids the usage
            // outright.
            if (Inputs.Where(a => a.InputUsage == IOInputUsage.Elevator_Button).Count() > 0)
            {
                results.Add(new ValidationResult(string.Format("Elevator Buttons are not allowed on an I/O panel")));
            }

            if (Relays.Where(a => a.RelayUsage == IORelayUsage.Alarm_Controller_Interface).Count() > 1)
            {
                results.Add(new ValidationResult(string.Format("More then one Alarm Controller Interface output is not allowed per panel")));
            }

            foreach (var i in Inputs)
            {
                // ValidationResult.Success is null, so this filter keeps only the child's real
                // failures.
                results.AddRange(i.Validate(validationContext).Where(a => a != ValidationResult.Success));

                if (i.InputUsage == IOInputUsage.Aux_In)
                {
                    // ValidateAuxInput also writes into the shared results list instead of
                    // returning its own.
                    ValidateAuxInput(i, results);
                }
            }

            foreach (var r in Relays)
            {
                results.AddRange(r.Validate(validationContext).Where(a => a != ValidationResult.Success));

                if (r.RelayUsage == IORelayUsage.Aux_Out)
                {
                    // For an aux output, a holiday group is only allowed together with a regular
                    // time zone.
                    if (!r.TimeZoneId.HasValue)
                    {
                        if (r.HolidayGroupId.HasValue)
                        {
                            results.Add(new ValidationResult(string.Format("Aux Output {0} must specify a regular time zone if a holiday group " +
                                                                           "is specified", r.Name)));
                        }
                    }
                }

                if (r.RelayUsage == IORelayUsage.Aux_Out)
                {
                    if (r.TimeZoneId.HasValue)
                    {
                        // ResetValue is compared with true, so null and false both pass; an
                        // initial state is only rejected when a time zone drives the output.
                        if (r.ResetValue == true)
                        {
                            results.Add(new ValidationResult(string.Format("Aux Output {0} cannot specify an initial state because a time zone " +
                                                                           "is used.", r.Name)));
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Appends failures to the caller's list. The count checks return early, so the per-target
        /// checks run only when there are 1 to 5 targets.
        /// </summary>
        private void ValidateAuxInput(IOInputConfiguration input, List<ValidationResult> results)
        {
            // Inputs whose action is Do_Nothing or Do_Nothing2 skip every rule below, including the
            // holiday-group rule.
            if (input.InputUsage != IOInputUsage.Aux_In || input.InputActionCode == InputActionCode.Do_Nothing || input.InputActionCode == InputActionCode.Do_Nothing2)
            {
                return;
            }

            if (!input.TimeZoneId.HasValue)
            {
                if(input.HolidayGroupId.HasValue)
                {
                    results.Add(new ValidationResult(string.Format("Aux Input {0} must specify a regular time zone if a holiday group " +
                                                                           "is specified", input.Name)));
                }
            }
            

            // TargetedOutputs is a comma-separated list of relay indices, e.g. "3,7" becomes [3,
            // 7]. Null, "" and "undefined" mean no targets. A non-numeric entry makes int.Parse
            // throw a FormatException out of Validate instead of adding a result.
            int[] outputIndices = string.IsNullOrEmpty(input.TargetedOutputs) || input.TargetedOutputs == "undefined"
                                      ? new int[0]
                                      : input.TargetedOutputs.Split(',').Select(a => int.Parse(a)).ToArray();

            if (outputIndices.Count() == 0)
            {
                results.Add(new ValidationResult(string.Format("Aux Input {0} requires atleast one target output", input.Name)));
                return;
            }

            // For example, "1,2,3,4,5,6" gives six indices, so this adds one error and no
            // per-target checks run.
            if (outputIndices.Count() > 5)
            {
                results.Add(new ValidationResult(string.Format("Aux Input {0} affects too many outputs. The maximum is 5", input.Name)));
                return;
            }


            foreach (var outputIndex in outputIndices)
            {
                // This check does not skip the lookup below. An index such as 70 with no matching
                // relay therefore also gets the message written at the null check.
                if (outputIndex > 63 || outputIndex < 0)
                {
                    results.Add(new ValidationResult(string.Format("Aux Input {0} has an invalid output target {1}", input.Name, outputIndex)));
                }

                // Targets match on IndexOnPanel within this request's Relays only; if two relays
                // share an index, the first one wins.
                var relay = Relays.Where(a => a.IndexOnPanel == outputIndex).FirstOrDefault();

                if (relay == null)
                {
                    results.Add(new ValidationResult(string.Format("Aux Input {0} has an invalid output target {1}", input.Name, outputIndex)));
                    continue;
                }

                // Once a relay is found, the messages name the relay by Name rather than by its
                // index.
                if (relay.RelayUsage != IORelayUsage.Aux_Out)
                {
                    results.Add(new ValidationResult(string.Format("Aux Input {0} has an invalid output target {1}. Target is not an Aux Output",
                                                                   input.Name,
                                                                   relay.Name)));
                    continue;
                }

                // Protected is compared with true, so a relay whose Protected value is null can
                // still be targeted.
                if (relay.Protected == true)
                {
                    results.Add(new ValidationResult(string.Format("Aux Input {0} has an invalid output target {1}. Protected outputs cannot be targeted",
                                                                   input.Name,
                                                                   relay.Name)));
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// Carries the fields of a new door on a parent panel, with its inside and outside reader
    /// settings.
    /// </summary>
    public class AddDoorWithPanel : IAddDoor
    {
        public byte AperioAddress { get; set; }

        public string Description { get; set; }

        public int DoorTimeZoneId { get; set; }

        public int HolidayTimeZoneGroupId { get; set; }

        public int? IndexOnPanel { get; set; }

        public string InsideReaderDescription { get; set; }

        public int? InsideReaderIndexOnPanel { get; set; }

        public string InsideReaderName { get; set; }

        public string Name { get; set; }

        public string OutsideReaderDescription { get; set; }

        public bool OutsideReaderEnabled { get; set; }

        public int? OutsideReaderIndexOnPanel { get; set; }

        public string OutsideReaderName { get; set; }

        public int ParentPanelId { get; set; }

        /// <summary>
        /// No rules are enforced here; the method always returns an empty list.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            return results;
        }
    }

    /// <summary>
    /// A paged GET of UnknownPanel records; all paging fields come from the generic base request.
    /// </summary>
    [Route("/api/Panels/UnknownPanels", "GET")]
    public class QueryUnknownPanels : GenericPagedRequest<UnknownPanel>
    {
    }

    /// <summary>
    /// MacAddress binds from the path segment and identifies the unknown panel to delete.
    /// </summary>
    [Route("/api/Panels/UnknownPanels/{MacAddress}", "DELETE")]
    public class DeleteUnknownPanel
    {
        public string MacAddress { get; set; }
    }

    [Route("/api/Panels/{PanelId}/AvailableUnmanagedDoorContacts", "GET")]
    public class GetAvailableUnmanagedDoorInputs : PermissionBasedGenericPagedRequest<AvailableUnmanagedDoorContacts>
    {
        public int PanelId { get; set; }

        /// <summary>
        /// Passes Permissions.Manage_Doors to the base request, which ties this query to that
        /// permission.
        /// </summary>
        public GetAvailableUnmanagedDoorInputs() 
            : base(Permissions.Manage_Doors)
        {
        }
    }

    public class GetAvailableUnmanagedDoorInputsResponse
    {
        /// <summary>
        /// Following ServiceStack convention, ResponseStatus carries error details when the call
        /// fails.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
        public List<AvailableUnmanagedDoorContacts> Results { get; set; }
    }

    /// <summary>
    /// One result row pairs a panel with one of its door inputs, giving both ids and display names.
    /// </summary>
    public class AvailableUnmanagedDoorContacts
    {
        public int PanelId { get; set; }

        public string PanelName { get; set; }

        public int InputId { get; set; }

        public string InputName { get; set; }
    }
}
