/*
 * Adds one custom field condition to a user query that still runs in the database, so every
 * condition here is translated to SQL. A user matches when at least one of their stored values for
 * the field id passes the operator's test. The query is passed by ref, so the caller's variable is
 * replaced with the narrowed one. Text operators compare the stored string; date operators first
 * turn it into a date inside SQL and compare that.
 */
using ProtectorNet.Db;
using ServiceStack.CacheAccess;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Security.Cryptography;
using System.Web;

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsService : HCServiceBase
    {
        /// <summary>
        /// Narrows the query in place by one custom field; any case not matched below, or a field
        /// name that is not an integer id, leaves the query unchanged.
        /// </summary>
        private void BuildCustomFieldFilter(ref IQueryable<User> query, CustomFieldQuery customField)
        {
            // fieldId, declared in the condition, is captured by every lambda below and sent to
            // SQL as a value.
            if (!string.IsNullOrEmpty(customField.FieldName) && int.TryParse(customField.FieldName, out int fieldId))
            {
                switch (customField.Operator)
                {
                    case CustomFieldOperator.Equals:
                        // Exact text comparison; unlike the other text operators, an empty search
                        // value is still applied rather than skipped.
                        query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && b.Value == customField.FieldValue).Any());
                        break;
                    case CustomFieldOperator.Contains:
                        // An empty search value would match every value, so the filter is skipped
                        // instead.
                        if (!string.IsNullOrEmpty(customField.FieldValue))
                            query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && b.Value.Contains(customField.FieldValue)).Any());
                        break;
                    // StartsWith and EndsWith are translated to SQL LIKE patterns, so they match a
                    // prefix or suffix of the stored text.
                    case CustomFieldOperator.StartsWith:
                        if (!string.IsNullOrEmpty(customField.FieldValue))
                            query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && b.Value.StartsWith(customField.FieldValue)).Any());
                        break;
                    case CustomFieldOperator.EndsWith:
                        if (!string.IsNullOrEmpty(customField.FieldValue))
                            query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && b.Value.EndsWith(customField.FieldValue)).Any());
                        break;
                    case CustomFieldOperator.EqualsDate:
                        // IsDate guards the conversion. DateAdd of 0 days turns text that SQL
                        // Server reads as a date into a datetime, and any other text becomes null,
                        // which fails every comparison, so such values never match. TruncateTime
                        // on both sides compares whole days, so a value stored with a time of day
                        // still matches EqualsDate on that day.
                        if (DateTime.TryParse(customField.FieldValue, out DateTime startDate))
                            query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && DbFunctions.TruncateTime((System.Data.Entity.SqlServer.SqlFunctions.IsDate(b.Value) == 1 ? System.Data.Entity.SqlServer.SqlFunctions.DateAdd("day", 0, b.Value) : null)) == DbFunctions.TruncateTime((DateTime?)startDate)).Any());
                        break;
                    case CustomFieldOperator.EqualsTime:
                        // The Time variant compares the full value, so it matches only the same
                        // moment down to the time of day.
                        if (DateTime.TryParse(customField.FieldValue, out startDate))
                            query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && (System.Data.Entity.SqlServer.SqlFunctions.IsDate(b.Value) == 1 ? System.Data.Entity.SqlServer.SqlFunctions.DateAdd("day", 0, b.Value) : null) == (DateTime?)startDate).Any());
                        break;
                    // Both bounds include the given value itself. StartsOn compares days, so any
                    // time on the start day qualifies; StartsOnTime needs a value at or after the
                    // exact moment.
                    case CustomFieldOperator.StartsOn:
                        // The empty check is covered by TryParse, which already fails on null or
                        // empty input.
                        if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out startDate))
                            query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && DbFunctions.TruncateTime((System.Data.Entity.SqlServer.SqlFunctions.IsDate(b.Value) == 1 ? System.Data.Entity.SqlServer.SqlFunctions.DateAdd("day", 0, b.Value) : null)) >= DbFunctions.TruncateTime((DateTime?)startDate)).Any());
                        break;
                    case CustomFieldOperator.StartsOnTime:
                        if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out startDate))
                            query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && (System.Data.Entity.SqlServer.SqlFunctions.IsDate(b.Value) == 1 ? System.Data.Entity.SqlServer.SqlFunctions.DateAdd("day", 0, b.Value) : null) >= startDate).Any());
                        break;
                    // EndsOn keeps values on or before the end day, at any time on that day;
                    // EndsOnTime cuts off at the exact moment given.
                    case CustomFieldOperator.EndsOn:
                        if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out DateTime endDate))
                            query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && DbFunctions.TruncateTime((System.Data.Entity.SqlServer.SqlFunctions.IsDate(b.Value) == 1 ? System.Data.Entity.SqlServer.SqlFunctions.DateAdd("day", 0, b.Value) : null)) <= DbFunctions.TruncateTime((DateTime?)endDate)).Any());
                        break;
                    case CustomFieldOperator.EndsOnTime:
                        // Compared against the nullable converted value, so a stored value that is
                        // not a date is left out here too.
                        if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out endDate))
                            query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && (System.Data.Entity.SqlServer.SqlFunctions.IsDate(b.Value) == 1 ? System.Data.Entity.SqlServer.SqlFunctions.DateAdd("day", 0, b.Value) : null) <= endDate).Any());
                        break;
                    // Both ends are inclusive, and a start later than the end matches no user.
                    case CustomFieldOperator.Between:
                        // The range is applied only when both values parse; if either one fails,
                        // no date filter is added at all.
                        if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out startDate) && DateTime.TryParse(customField.FieldValue2, out endDate))
                            query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && DbFunctions.TruncateTime((System.Data.Entity.SqlServer.SqlFunctions.IsDate(b.Value) == 1 ? System.Data.Entity.SqlServer.SqlFunctions.DateAdd("day", 0, b.Value) : null)) >= DbFunctions.TruncateTime((DateTime?)startDate) && DbFunctions.TruncateTime((System.Data.Entity.SqlServer.SqlFunctions.IsDate(b.Value) == 1 ? System.Data.Entity.SqlServer.SqlFunctions.DateAdd("day", 0, b.Value) : null)) <= DbFunctions.TruncateTime((DateTime?)endDate)).Any());
                        break;
                    case CustomFieldOperator.BetweenTime:
                        // The same inclusive range at full time resolution; the conversion is
                        // written out once for each bound.
                        if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out startDate) && DateTime.TryParse(customField.FieldValue2, out endDate))
                            query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && (System.Data.Entity.SqlServer.SqlFunctions.IsDate(b.Value) == 1 ? System.Data.Entity.SqlServer.SqlFunctions.DateAdd("day", 0, b.Value) : null) >= startDate && (System.Data.Entity.SqlServer.SqlFunctions.IsDate(b.Value) == 1 ? System.Data.Entity.SqlServer.SqlFunctions.DateAdd("day", 0, b.Value) : null) <= endDate).Any());
                        break;
                }
            }
        }
    }
}
