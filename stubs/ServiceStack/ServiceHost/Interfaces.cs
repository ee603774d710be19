// Stands in for ServiceStack v3 ServiceStack.ServiceHost: the request/response abstractions,
// [Route] and the request filter contract.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;

namespace ServiceStack.ServiceHost
{
	public interface IHttpRequest
	{
		/// <summary>The host's own request object (HttpListenerRequest for AppHostHttpListenerBase).</summary>
		object OriginalRequest { get; }
		string HttpMethod { get; }
		string ContentType { get; }
		string ResponseContentType { get; set; }
		string PathInfo { get; }
		string RawUrl { get; }
		string RemoteIp { get; }
		NameValueCollection Headers { get; }
		NameValueCollection QueryString { get; }
		NameValueCollection FormData { get; }
		IDictionary<string, Cookie> Cookies { get; }
		Dictionary<string, object> Items { get; }
		string GetRawBody();
		T TryResolve<T>();
	}

	public interface IHttpResponse
	{
		object OriginalResponse { get; }
		int StatusCode { get; set; }
		string StatusDescription { get; set; }
		string ContentType { get; set; }
		Stream OutputStream { get; }
		bool IsClosed { get; }
		void AddHeader(string name, string value);
		void SetCookie(Cookie cookie);
		void Close();
	}

	public interface IRequestContext : IDisposable
	{
		T Get<T>() where T : class;
	}

	/// <summary>Marker of service classes.</summary>
	public interface IService
	{
	}

	/// <summary>A filter run before the service; Copy gives the instance to run for one request.</summary>
	public interface IHasRequestFilter
	{
		int Priority { get; }
		void RequestFilter(IHttpRequest req, IHttpResponse res, object requestDto);
		IHasRequestFilter Copy();
	}

	/// <summary>Maps a path template (with {Name} placeholders) and verbs to the request DTO it decorates.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class RouteAttribute : Attribute
	{
		public RouteAttribute(string path)
			: this(path, null)
		{
		}

		public RouteAttribute(string path, string verbs)
		{
			this.Path = path;
			this.Verbs = verbs;
		}

		public string Path { get; set; }

		/// <summary>Comma separated verbs; null or empty means any verb.</summary>
		public string Verbs { get; set; }

		public string Summary { get; set; }
		public string Notes { get; set; }
	}

	public static class HttpMethods
	{
		public const string Get = "GET";
		public const string Put = "PUT";
		public const string Post = "POST";
		public const string Delete = "DELETE";
		public const string Options = "OPTIONS";
	}
}
