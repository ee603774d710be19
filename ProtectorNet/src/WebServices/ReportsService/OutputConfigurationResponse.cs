/*
 * Returns output configuration rows. Deriving from ReportBase gives it page fields but no
 * TotalPages or ResponseStatus.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ProtectorNet.WebServices.ReportsService
{
    [DataContract]
    public class OutputConfigurationResponse : ReportBase
    {
        [DataMember(Order = 1)]
        public List<OutputConfigurationEntry> Results { get; set; } 
        
    }
}
