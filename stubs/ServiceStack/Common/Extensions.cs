// Stands in for ServiceStack v3 ServiceStack.Common: small extension methods on dictionaries and
// on the HTTP request/response.
using System;
using System.Collections.Generic;
using System.Globalization;
using ServiceStack.ServiceHost;

namespace ServiceStack.Common
{
	public static class DictionaryExtensions
	{
		public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
		{
			TValue value;
			return dictionary.TryGetValue(key, out value) ? value : default(TValue);
		}
	}

	public static class HttpExtensions
	{
		/// <summary>True when the request's If-Modified-Since is not older than lastModified (to the second).</summary>
		public static bool HasNotModifiedSince(this IHttpRequest httpReq, DateTime? lastModified)
		{
			if (lastModified == null)
				return false;
			var header = httpReq.Headers["If-Modified-Since"];
			DateTime since;
			if (header == null || !DateTime.TryParse(header, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out since))
				return false;
			var modified = lastModified.Value.ToUniversalTime();
			modified = new DateTime(modified.Year, modified.Month, modified.Day, modified.Hour, modified.Minute, modified.Second, DateTimeKind.Utc);
			return modified <= since;
		}

		public static void AddHeaderLastModified(this IHttpResponse httpRes, DateTime? lastModified)
		{
			if (lastModified == null)
				return;
			httpRes.AddHeader("Last-Modified", lastModified.Value.ToUniversalTime().ToString("R"));
		}

		/// <summary>Ends the response; nothing more is written to it.</summary>
		public static void EndRequest(this IHttpResponse httpRes, bool skipHeaders)
		{
			httpRes.Close();
		}
	}
}
