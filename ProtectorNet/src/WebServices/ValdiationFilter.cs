/*
 * Checks each incoming request DTO against its data-annotation attributes, such as Range(0, 500)
 * on PerPage, and writes an error response listing the failing members.
 */
using System.Collections.Generic;
using System.Linq;
using ServiceStack.ServiceHost;
using System.ComponentModel.DataAnnotations;
using ServiceStack.Validation;
using ServiceStack.WebHost.Endpoints.Extensions;

namespace ProtectorNet.WebServices
{
    public class ValdiationFilter
    {
        public void RequestFilter(IHttpRequest req, IHttpResponse res, object requestDto)
        {
            var properties = requestDto.GetType().GetProperties();

            var ctx = new ValidationContext(requestDto, serviceProvider: null, items: null);
            var results = new List<ValidationResult>();
            // The final true validates every annotated property, not only Required ones.
            if (!Validator.TryValidateObject(requestDto, ctx, results, true))
            {
                // Each failure becomes a field error with code "valError", its first member name
                // and its message.
                var response = DtoUtils.CreateErrorResponse(requestDto, new ValidationErrorResult(results.Select(a => new ValidationErrorField("valError", a.MemberNames.FirstOrDefault(), a.ErrorMessage)).ToList()));

                res.WriteToResponse(req, response);
            }
        }
    }
}
