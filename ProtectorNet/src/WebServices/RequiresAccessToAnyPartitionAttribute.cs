using System;
using System.Linq;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices {
  /// <summary>
  /// Passes a system administrator, or a session holding the permission on any of its partitions;
  /// anyone else gets 403. Modelled on Helpers.RequiresAccessToSpecificPartitionAttribute.
  /// </summary>
  [System.AttributeUsage( System.AttributeTargets.Class | System.AttributeTargets.Method )]
  public class RequiresAccessToAnyPartitionAttribute : AuthenticateAttribute {
    public Permissions Permission { get; set; }

    public RequiresAccessToAnyPartitionAttribute( Permissions permission ) {
      Permission = permission;
    }

    public override void Execute( IHttpRequest req, IHttpResponse res, object requestDto ) {
      base.Execute( req, res, requestDto );
      if (res.IsClosed)
        return;
      var session = req.GetSession( false ) as HCCustomSession;
      if (session.IsSysAdmin)
        return;
      if (session.Partitions.Any( a => a.Permissions.Contains( Permission.ToString() ) ))
        return;

      res.StatusCode = 403;
      res.StatusDescription = "No Permissions to " + Permission + " on any partition";
      res.Close();
    }
  }
}
