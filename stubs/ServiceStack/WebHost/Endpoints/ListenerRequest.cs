// Stands in for ServiceStack v3's HttpListener request/response wrappers (IHttpRequest,
// IHttpResponse, IRequestContext). The response is buffered and sent when closed.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using ServiceStack.ServiceHost;

namespace ServiceStack.WebHost.Endpoints
{
	public class ListenerRequest : IHttpRequest
	{
		private readonly HttpListenerRequest request;
		private readonly IAppHost appHost;
		private string rawBody;
		private NameValueCollection formData;
		private Dictionary<string, Cookie> cookies;

		public ListenerRequest(HttpListenerRequest request, IAppHost appHost)
		{
			this.request = request;
			this.appHost = appHost;
			this.Items = new Dictionary<string, object>();
			this.PathInfo = Uri.UnescapeDataString(request.Url.AbsolutePath);
		}

		public object OriginalRequest
		{
			get { return this.request; }
		}

		public string HttpMethod
		{
			get { return this.request.HttpMethod; }
		}

		public string ContentType
		{
			get { return this.request.ContentType; }
		}

		public string ResponseContentType { get; set; }

		public string PathInfo { get; private set; }

		public string RawUrl
		{
			get { return this.request.RawUrl; }
		}

		public string RemoteIp
		{
			// This stub gives only the socket peer's address. ServiceStack first takes an
			// X-Forwarded-For or X-Real-IP header.
			get { return this.request.RemoteEndPoint == null ? null : this.request.RemoteEndPoint.Address.ToString(); }
		}

		public NameValueCollection Headers
		{
			get { return this.request.Headers; }
		}

		public NameValueCollection QueryString
		{
			get { return this.request.QueryString; }
		}

		/// <summary>The fields of an application/x-www-form-urlencoded body.</summary>
		public NameValueCollection FormData
		{
			get
			{
				if (this.formData == null)
				{
					var contentType = this.ContentType ?? "";
					// This stub fills the form only from url-encoded bodies. ServiceStack also
					// reads multipart/form-data bodies and their files.
					this.formData = contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase)
						? HttpUtility.ParseQueryString(GetRawBody())
						: new NameValueCollection();
				}
				return this.formData;
			}
		}

		public IDictionary<string, Cookie> Cookies
		{
			get
			{
				if (this.cookies == null)
				{
					this.cookies = new Dictionary<string, Cookie>();
					foreach (Cookie cookie in this.request.Cookies)
						this.cookies[cookie.Name] = cookie;
				}
				return this.cookies;
			}
		}

		public Dictionary<string, object> Items { get; private set; }

		/// <summary>The body as text (read once).</summary>
		public string GetRawBody()
		{
			if (this.rawBody == null)
			{
				if (!this.request.HasEntityBody)
					return this.rawBody = "";
				using (var reader = new StreamReader(this.request.InputStream, this.request.ContentEncoding ?? Encoding.UTF8))
					this.rawBody = reader.ReadToEnd();
			}
			return this.rawBody;
		}

		public T TryResolve<T>()
		{
			return this.appHost == null ? default(T) : this.appHost.TryResolve<T>();
		}
	}

	public class ListenerResponse : IHttpResponse
	{
		private readonly HttpListenerResponse response;
		private readonly MemoryStream buffer = new MemoryStream();
		private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
		private readonly List<Cookie> cookies = new List<Cookie>();

		public ListenerResponse(HttpListenerResponse response)
		{
			this.response = response;
			this.StatusCode = 200;
		}

		public object OriginalResponse
		{
			get { return this.response; }
		}

		public int StatusCode { get; set; }
		public string StatusDescription { get; set; }
		public string ContentType { get; set; }

		public Stream OutputStream
		{
			get { return this.buffer; }
		}

		public bool IsClosed { get; private set; }

		public void AddHeader(string name, string value)
		{
			if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
				this.ContentType = value;
			else
				this.headers.Add(new KeyValuePair<string, string>(name, value));
		}

		public void SetCookie(Cookie cookie)
		{
			this.cookies.Add(cookie);
		}

		/// <summary>Sends status, headers, cookies and the buffered body, and ends the response.</summary>
		public void Close()
		{
			if (this.IsClosed)
				return;
			this.IsClosed = true;
			try
			{
				this.response.StatusCode = this.StatusCode;
				if (this.StatusDescription != null)
					this.response.StatusDescription = this.StatusDescription;
				if (this.ContentType != null)
					this.response.ContentType = this.ContentType;
				foreach (var header in this.headers)
				{
					if (string.Equals(header.Key, "Date", StringComparison.OrdinalIgnoreCase))
						continue;
					this.response.AddHeader(header.Key, header.Value);
				}
				// One Set-Cookie header each (the listener's own cookie list keeps only the last).
				foreach (var cookie in this.cookies)
					this.response.Headers.Add("Set-Cookie", ToSetCookie(cookie));
				var body = this.buffer.ToArray();
				this.response.ContentLength64 = body.Length;
				if (body.Length > 0)
					this.response.OutputStream.Write(body, 0, body.Length);
				this.response.Close();
			}
			catch (HttpListenerException)
			{
				// The client went away.
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
				// The listener already answered and closed the response itself (e.g. 411).
			}
		}

		private static string ToSetCookie(Cookie cookie)
		{
			var text = new StringBuilder(cookie.Name).Append('=').Append(cookie.Value);
			if (!string.IsNullOrEmpty(cookie.Path))
				text.Append("; Path=").Append(cookie.Path);
			if (cookie.Expires != DateTime.MinValue)
				text.Append("; Expires=").Append(cookie.Expires.ToUniversalTime().ToString("R"));
			if (cookie.HttpOnly)
				text.Append("; HttpOnly");
			return text.ToString();
		}
	}

	public class RequestContext : IRequestContext
	{
		private readonly IHttpRequest httpReq;
		private readonly IHttpResponse httpRes;

		public RequestContext(IHttpRequest httpReq, IHttpResponse httpRes)
		{
			this.httpReq = httpReq;
			this.httpRes = httpRes;
		}

		public T Get<T>() where T : class
		{
			if (this.httpReq is T)
				return (T)(object)this.httpReq;
			if (this.httpRes is T)
				return (T)(object)this.httpRes;
			var original = this.httpReq.OriginalRequest as T;
			return original ?? this.httpReq.TryResolve<T>();
		}

		public void Dispose()
		{
		}
	}
}
