// Stands in for ServiceStack v3 routing: [Route] path templates with {Name} placeholders and
// verb lists, plus Routes.Add<T>(path[, verbs]) and the predefined /json/reply/{RequestType} routes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ServiceStack.ServiceHost;

namespace ServiceStack.WebHost.Endpoints
{
	public class RestPath
	{
		private readonly string[] segments;
		private readonly HashSet<string> verbs;

		public RestPath(Type requestType, string path, string verbs)
		{
			this.RequestType = requestType;
			this.Path = path;
			this.Verbs = verbs;
			this.segments = Split(path);
			this.verbs = new HashSet<string>((verbs ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim().ToUpperInvariant()));
		}

		public Type RequestType { get; private set; }
		public string Path { get; private set; }
		public string Verbs { get; private set; }

		/// <summary>Literal segments count more than placeholders when several routes match.</summary>
		public int Score
		{
			get { return this.segments.Count(s => !IsVariable(s)) * 2 + this.segments.Length; }
		}

		internal static string[] Split(string path)
		{
			return (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		}

		private static bool IsVariable(string segment)
		{
			return segment.StartsWith("{") && segment.EndsWith("}");
		}

		public bool AllowsVerb(string verb)
		{
			return this.verbs.Count == 0 || this.verbs.Contains(verb.ToUpperInvariant());
		}

		/// <summary>The placeholder values when pathSegments fit this template, else null.</summary>
		public Dictionary<string, string> Match(string[] pathSegments)
		{
			if (pathSegments.Length != this.segments.Length)
				return null;
			var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			for (var i = 0; i < this.segments.Length; i++)
			{
				var segment = this.segments[i];
				if (IsVariable(segment))
					values[segment.Substring(1, segment.Length - 2)] = pathSegments[i];
				else if (!string.Equals(segment, pathSegments[i], StringComparison.OrdinalIgnoreCase))
					return null;
			}
			return values;
		}
	}

	public class ServiceRoutes
	{
		private readonly List<RestPath> restPaths = new List<RestPath>();

		public IEnumerable<RestPath> RestPaths
		{
			get { return this.restPaths; }
		}

		public ServiceRoutes Add<TRequest>(string restPath)
		{
			return Add(typeof(TRequest), restPath, null);
		}

		public ServiceRoutes Add<TRequest>(string restPath, string verbs)
		{
			return Add(typeof(TRequest), restPath, verbs);
		}

		public ServiceRoutes Add(Type requestType, string restPath, string verbs)
		{
			lock (this.restPaths)
			{
				if (!this.restPaths.Any(p => p.RequestType == requestType && p.Path == restPath && p.Verbs == verbs))
					this.restPaths.Add(new RestPath(requestType, restPath, verbs));
			}
			return this;
		}

		/// <summary>Adds the [Route]s that the given request types declare (not those they inherit).</summary>
		public void AddFromTypes(IEnumerable<Type> requestTypes)
		{
			foreach (var type in requestTypes)
			{
				foreach (RouteAttribute route in type.GetCustomAttributes(typeof(RouteAttribute), false))
					Add(type, route.Path, route.Verbs);
			}
		}

		public void AddFromAssembly(Assembly assembly)
		{
			AddFromTypes(LoadableTypes(assembly).Where(t => t.IsClass && !t.IsAbstract));
		}

		/// <summary>The types of assembly, without those that fail to load.</summary>
		internal static Type[] LoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				return ex.Types.Where(t => t != null).ToArray();
			}
		}

		/// <summary>The route that takes verb on pathInfo (the best scored one), with its placeholder values.</summary>
		public RestPath Find(string verb, string pathInfo, out Dictionary<string, string> pathValues)
		{
			var pathSegments = RestPath.Split(pathInfo);
			pathValues = null;
			RestPath best = null;
			List<RestPath> candidates;
			lock (this.restPaths)
				candidates = this.restPaths.ToList();
			foreach (var restPath in candidates)
			{
				if (!restPath.AllowsVerb(verb))
					continue;
				var values = restPath.Match(pathSegments);
				if (values != null && (best == null || restPath.Score > best.Score))
				{
					best = restPath;
					pathValues = values;
				}
			}
			return best;
		}
	}
}
