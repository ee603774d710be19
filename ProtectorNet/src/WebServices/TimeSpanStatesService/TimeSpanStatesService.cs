/*
 * Serves the list of states a timespan can take for one kind of time zone mode. GET
 * /api/TimeSpanStates/{Type} matches Type without regard to case against five mode enums and
 * returns a StatesResponse built for the matching one. The response's constructor walks the values
 * of that enum and turns each into a StateDescription holding its integer index, its description
 * text, its colour, and two lighter shades made by ColorHelper. Any other Type produces a
 * validation error on the Type field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Windows.Forms;
using ProtectorNet.Data.Helpers;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices.TimeSpanStatesService
{
    [Route("/api/TimeSpanStates/{Type}", "GET")]
    [NotDocumented]
    public class GetStates
    {
        [Description("Type of query. Either doortimezonemode, usertimezonemode or floortimezonemode are allowed")]
        public string Type { get; set; }
    }

    /// <summary>
    /// T must be an enum type, since Enum.GetValues throws for anything else. The (int)item
    /// unboxing also requires the enum's underlying type to be int, or it throws
    /// InvalidCastException.
    /// </summary>
    public class StatesResponse<T> : List<StateDescription>
    {
        public ResponseStatus ResponseStatus { get; set; }

        public StatesResponse()
        {
            // Entries are added in the order Enum.GetValues returns them, and index carries the
            // numeric value rather than the position.
            foreach (var item in Enum.GetValues(typeof(T)))
            {
                // hoverColor is lightened by 0.4 and selectedColor by 0.2, so the hover shade is
                // the paler of the two. The base colour is looked up again for each shade.
                this.Add(new StateDescription() 
                    {
                        index = (int)item,
                        name = ((Enum)item).GetDescriptionForEnum<T>(),
                        color = ((Enum)item).GetColorValueForEnum<T>(),
                        hoverColor = ColorHelper.Lighten(((Enum)item).GetColorValueForEnum<T>(), 0.4f),
                        selectedColor = ColorHelper.Lighten(((Enum)item).GetColorValueForEnum<T>(), 0.2f),
                    });
            }
        }

    }

    public class StateDescription
    {
        [Description("Index of State")]
        public int index { get; set; }
        [Description("Name of State")]
        public string name { get; set; }
        [Description("Color of State")]
        public string color { get; set; }
        [Description("Hover Color (not used)")]
        public string hoverColor { get; set; }
        [Description("Selected Color (not used)")]
        public string selectedColor { get; set; }
    }

    internal static class ColorHelper
    {
        /// <summary>
        /// Parses an HTML colour string, blends it lighter with ControlPaint.Light, and formats the
        /// result back with ColorTranslator.ToHtml. A string FromHtml cannot parse throws here,
        /// which aborts the whole response.
        /// </summary>
        internal static string Lighten(string hexColor, float percentage)
        {
            return ColorTranslator.ToHtml(ControlPaint.Light(ColorTranslator.FromHtml(hexColor), percentage));
        }

        internal static string Darken(string hexColor, float percentage)
        {
            return ColorTranslator.ToHtml(ControlPaint.Dark(ColorTranslator.FromHtml(hexColor), percentage));
        }
    }

    [ServiceDescription("Timespan State Service", "Providers helper methods for returning the various modes available for a timespan within a timezone")]
    [AuthenticateAttribute]
    public class TimeSpanStatesService : HCServiceBase
    {
        [ServiceMethodDescription("Query available time span states")]
        [ServiceReturnType(typeof(StatesResponse<>))]
        public object Get(GetStates request)
        {
            // Type must be non-null, because ToLower is called on it before any comparison. Each
            // branch lowercases it again.
            if (request.Type.ToLower() == "doortimezonemode")
            {
                return new StatesResponse<DoorTimeZoneMode>();
            }
            else if (request.Type.ToLower() == "floortimezonemode")
            {
                return new StatesResponse<FloorTimeZoneMode>();
            }
            else if (request.Type.ToLower() == "usertimezonemode")
            {
                return new StatesResponse<UserTimeZoneMode>();
            }
            else if (request.Type.ToLower() == "inputtimezonemode")
            {
                return new StatesResponse<InputTimeZoneMode>();
            }
            else if (request.Type.ToLower() == "outputtimezonemode")
            {
                return new StatesResponse<OutputTimeZoneMode>();
            }

            // Reached for any Type outside the five names above, for example "holidaymode".
            return ReturnValidationError(Request, Response, request, new ValidationResult("Invalid Type Specified", new[] { "Type" }));
        }
    }
}
