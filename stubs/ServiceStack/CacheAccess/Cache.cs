// Stands in for ServiceStack v3 ServiceStack.CacheAccess: ICacheClient and the in-memory
// MemoryCacheClient (which keeps the objects themselves, with optional expiry).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ServiceStack.CacheAccess
{
	public interface ICacheClient : IDisposable
	{
		bool Remove(string key);
		void RemoveAll(IEnumerable<string> keys);
		T Get<T>(string key);
		long Increment(string key, uint amount);
		long Decrement(string key, uint amount);
		bool Add<T>(string key, T value);
		bool Set<T>(string key, T value);
		bool Replace<T>(string key, T value);
		bool Add<T>(string key, T value, DateTime expiresAt);
		bool Set<T>(string key, T value, DateTime expiresAt);
		bool Replace<T>(string key, T value, DateTime expiresAt);
		bool Add<T>(string key, T value, TimeSpan expiresIn);
		bool Set<T>(string key, T value, TimeSpan expiresIn);
		bool Replace<T>(string key, T value, TimeSpan expiresIn);
		void FlushAll();
		IDictionary<string, T> GetAll<T>(IEnumerable<string> keys);
		void SetAll<T>(IDictionary<string, T> values);
	}
}

namespace ServiceStack.CacheAccess.Providers
{
	public class MemoryCacheClient : ICacheClient
	{
		private class Entry
		{
			public object Value;
			public DateTime? ExpiresAt;

			public bool Expired
			{
				get { return this.ExpiresAt != null && this.ExpiresAt.Value <= DateTime.UtcNow; }
			}
		}

		private readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

		public bool FlushOnDispose { get; set; }

		private bool TryGet(string key, out Entry entry)
		{
			if (this.entries.TryGetValue(key, out entry))
			{
				if (!entry.Expired)
					return true;
				this.entries.Remove(key);
			}
			entry = null;
			return false;
		}

		private bool Store(string key, object value, DateTime? expiresAt, bool? mustExist)
		{
			lock (this.entries)
			{
				Entry entry;
				var exists = TryGet(key, out entry);
				if (mustExist == true && !exists)
					return false;
				if (mustExist == false && exists)
					return false;
				this.entries[key] = new Entry { Value = value, ExpiresAt = expiresAt == null ? (DateTime?)null : expiresAt.Value.ToUniversalTime() };
				return true;
			}
		}

		public bool Remove(string key)
		{
			lock (this.entries)
				return this.entries.Remove(key);
		}

		public void RemoveAll(IEnumerable<string> keys)
		{
			foreach (var key in keys)
				Remove(key);
		}

		/// <summary>Removes the keys matching pattern, where '*' stands for any text.</summary>
		public void RemoveByPattern(string pattern)
		{
			var regex = new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$");
			lock (this.entries)
			{
				foreach (var key in this.entries.Keys.Where(k => regex.IsMatch(k)).ToList())
					this.entries.Remove(key);
			}
		}

		public T Get<T>(string key)
		{
			lock (this.entries)
			{
				Entry entry;
				if (TryGet(key, out entry) && entry.Value is T)
					return (T)entry.Value;
				return default(T);
			}
		}

		public long Increment(string key, uint amount)
		{
			return Change(key, amount);
		}

		public long Decrement(string key, uint amount)
		{
			return Change(key, -amount);
		}

		private long Change(string key, long amount)
		{
			lock (this.entries)
			{
				Entry entry;
				long value = TryGet(key, out entry) ? Convert.ToInt64(entry.Value) : 0;
				value += amount;
				this.entries[key] = new Entry { Value = value, ExpiresAt = entry == null ? null : entry.ExpiresAt };
				return value;
			}
		}

		public bool Add<T>(string key, T value) { return Store(key, value, null, false); }
		public bool Set<T>(string key, T value) { return Store(key, value, null, null); }
		public bool Replace<T>(string key, T value) { return Store(key, value, null, true); }
		public bool Add<T>(string key, T value, DateTime expiresAt) { return Store(key, value, expiresAt, false); }
		public bool Set<T>(string key, T value, DateTime expiresAt) { return Store(key, value, expiresAt, null); }
		public bool Replace<T>(string key, T value, DateTime expiresAt) { return Store(key, value, expiresAt, true); }
		public bool Add<T>(string key, T value, TimeSpan expiresIn) { return Store(key, value, DateTime.UtcNow.Add(expiresIn), false); }
		public bool Set<T>(string key, T value, TimeSpan expiresIn) { return Store(key, value, DateTime.UtcNow.Add(expiresIn), null); }
		public bool Replace<T>(string key, T value, TimeSpan expiresIn) { return Store(key, value, DateTime.UtcNow.Add(expiresIn), true); }

		public void FlushAll()
		{
			lock (this.entries)
				this.entries.Clear();
		}

		public IDictionary<string, T> GetAll<T>(IEnumerable<string> keys)
		{
			var values = new Dictionary<string, T>();
			foreach (var key in keys)
				values[key] = Get<T>(key);
			return values;
		}

		public void SetAll<T>(IDictionary<string, T> values)
		{
			foreach (var pair in values)
				Set(pair.Key, pair.Value);
		}

		public void Dispose()
		{
			if (this.FlushOnDispose)
				FlushAll();
		}
	}
}
