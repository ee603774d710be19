/*
 * Paging types for requests and results. Setting OrderBy on a request parses it into a list of
 * sort definitions. PagedResultSet pairs the unpaged total with a materialized page of rows. The
 * marker attributes and the exception type carry no members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack.OrmLite;

namespace ProtectorNet.WebServices
{
    [DataContract]
    public abstract class PagedRequest<T> : IPagedRequest<T>
    {
        [DataMember]
        public int PageNumber { get; set; }
        [DataMember]
        public int PerPage { get; set; }
        [DataMember]
        public string Filter { get; set; }
        private string orderBy;
        [DataMember]
        public string OrderBy { get { return orderBy; } set { 
            orderBy = value; OrderByDefintion = UpdateOrderByDefinition(value); 
        } }
        [IgnoreDataMember]
        public List<OrderByDefinition> OrderByDefintion { get; set; }

        /// <summary>
        /// Splits on commas, then on spaces. "Name desc, Id" gives Name descending and Id
        /// ascending. Any second word other than "Desc" in any case means ascending. A null or
        /// empty string gives an empty list, which makes the paging helpers fall back to their
        /// defaults.
        /// </summary>
        protected List<OrderByDefinition> UpdateOrderByDefinition(string value)
        {
            var ret = new List<OrderByDefinition>();
            if(string.IsNullOrEmpty(value)){
                return ret;
            }
            foreach(var s in value.Split(',')){
                var part = s.Trim().Split(' ');
                if (part.Length == 1)
                {
                    ret.Add(new OrderByDefinition(OrderByDirection.Asc, part[0].Trim()));
                }
                else
                {
                    var dir = (part[1].Equals("Desc", StringComparison.CurrentCultureIgnoreCase)) ? OrderByDirection.Desc : OrderByDirection.Asc;
                    ret.Add(new OrderByDefinition(dir, part[0].Trim()));
                }
            }
            return ret;
        }
    }

    public class PagedResultSet<T> : IPagedResultSet<T>
    {
        public PagedResultSet()
        {
        }
        /// <summary>
        /// The total is passed in separately because Results holds only the requested page, listed
        /// right away.
        /// </summary>
        public PagedResultSet(int totalRecords, IQueryable<T> results, int pageNum, int perPage, List<OrderByDefinition> orderedBy)
        {
            this.TotalRecords = totalRecords;
            this.Results = results.HandlePagination(pageNum, perPage, orderedBy).ToList();
        }
        public int TotalRecords { get; set; }

        public List<T> Results { get; set; }


        /// <summary>
        /// Not set by either constructor.
        /// </summary>
        public string OrderedBy { get; set; }


        public ServiceStack.ServiceInterface.ServiceModel.ResponseStatus ResponseStatus { get; set; }
    }

    public class IgnoreLicenseRequestFilterAttribute : Attribute
    {
    }

    public class LiceningBlockedGetRequestFilterAttribute : Attribute
    {
    }

    public class ProductNotLicensedException : Exception
    {
    }
}
