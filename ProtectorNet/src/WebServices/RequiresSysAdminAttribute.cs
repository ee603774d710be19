using System;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices {
  /// <summary>
  /// Passes only a system administrator's session; anyone else gets 403. Used on handlers and on
  /// request DTO classes.
  /// </summary>
  [System.AttributeUsage( System.AttributeTargets.Class | System.AttributeTargets.Method )]
  public class RequiresSysAdminAttribute : AuthenticateAttribute {
    public override void Execute( IHttpRequest req, IHttpResponse res, object requestDto ) {
      base.Execute( req, res, requestDto );
      if (res.IsClosed)
        return;
      var session = req.GetSession( false ) as HCCustomSession;
      if (session.IsSysAdmin)
        return;

      res.StatusCode = 403;
      res.StatusDescription = "Requires a system administrator";
      res.Close();
    }
  }
}
