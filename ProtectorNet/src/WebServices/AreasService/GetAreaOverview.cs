/*
 * Returns a tree of partitions, their sites and their areas for the overview page. The request
 * takes no parameters, and the nested types define each level of the tree.
 */
using System.Collections.Generic;
using ProtectorNet.Common;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices.AreasService
{
    [Route("/api/Areas/Overview", "GET")]
    public class GetAreaOverview
    {
    }

    public class GetAreaOverviewResponse 
    {
        public List<PartitionDefinition> Results { get; set; } 
        public ResponseStatus ResponseStatus { get; set; }

        public class PartitionDefinition
        {
            public string Name { get; set; }
            public int Id { get; set; }
            public List<SiteDefinition> Sites { get; set; }

        }

        public class SiteDefinition
        {
            public string Name { get; set; }
            public int Id { get; set; }
            public List<AreaDefinition> Areas { get; set; }
        }

        /// <summary>
        /// Inside GetAreaOverviewResponse, this nested type hides the namespace-level
        /// AreaDefinition, so SiteDefinition.Areas holds this version, which has AreaNumber and no
        /// SiteId.
        /// </summary>
        public class AreaDefinition
        {
            public string Name { get; set; }
            public int Id { get; set; }
            public int AreaNumber { get; set; }
        }
    }
}
