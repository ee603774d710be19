/*
 * Generic reply for a panel-relays query: a list of results of type T plus a ServiceStack
 * ResponseStatus that carries error details.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ProtectorNet.Db;
using ServiceStack.ServiceInterface.ServiceModel;


namespace ProtectorNet.WebServices.PanelsService
{
    public class QueryPanelRelaysResponse<T>
    {
        /// <summary>
        /// Panel relay configurations
        /// </summary>
        [Description("Relay Configuration Results")]
        public List<T> Results { get; set; }

        [Description("Response Status")]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
