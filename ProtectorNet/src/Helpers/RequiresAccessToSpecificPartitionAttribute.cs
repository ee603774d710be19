/*
 * Filters service methods: it authenticates the caller, then allows the request only if the
 * session is a sysadmin or holds the given permission on the partition named by the request DTO.
 * Otherwise it answers 403 and closes the response.
 */
using System;
using System.Linq;
using ProtectorNet.Db;
using ProtectorNet.WebServices;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.Helpers {
  [System.AttributeUsage( System.AttributeTargets.Method )]
  public class RequiresAccessToSpecificPartitionAttribute : AuthenticateAttribute {
    public Permissions Permission { get; set; }
    public bool IgnoreSysAdmin { get; set; }

    public RequiresAccessToSpecificPartitionAttribute( Permissions permission ) {
      Permission = permission;
    }
    /// <summary>
    /// Leaves Permission at the enum's default value.
    /// </summary>
    public RequiresAccessToSpecificPartitionAttribute() { }

    public override void Execute( IHttpRequest req, IHttpResponse res, object requestDto ) {
      var reqPartition = requestDto as IRequestASpecificPartition;
      if (reqPartition == null) {
        // Misuse on a DTO without a partition is raised as an exception, not answered as 403.
        throw new InvalidOperationException( "Request of type " + requestDto.GetType() + " does not implement IRequestASpecificPartition" );
      }
      base.Execute( req, res, requestDto );
      // A closed response means base authentication already rejected the request.
      if (res.IsClosed)
        return;
      var session = req.GetSession( false ) as HCCustomSession;
      if (session.IsSysAdmin && !IgnoreSysAdmin)
        return;
      // The permission is matched by comparing its enum name, as a string, with the partition's
      // permission strings.
      if (session.Partitions.Where( a => a.Id == reqPartition.PartitionId && a.Permissions.Contains( Permission.ToString() ) ).Any())
        return;

      res.StatusCode = 403;
      res.StatusDescription = "No Permissions to " + Permission + " on specified partition";
      res.Close();

    }
  }
}
