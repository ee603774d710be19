// Stands in for Funq.Container of ServiceStack v3: a small IoC container (instances, factories,
// RegisterAs, Resolve/TryResolve and autowiring of public properties).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Funq
{
	public class Container : IDisposable
	{
		private readonly Dictionary<Type, Func<Container, object>> factories = new Dictionary<Type, Func<Container, object>>();
		private readonly Dictionary<Type, object> singletons = new Dictionary<Type, object>();
		private readonly List<object> created = new List<object>();
		private readonly object sync = new object();

		public void Register<TService>(TService instance)
		{
			lock (this.sync)
			{
				this.factories.Remove(typeof(TService));
				this.singletons[typeof(TService)] = instance;
			}
		}

		/// <summary>The factory runs once; its result is kept (container scope).</summary>
		public void Register<TService>(Func<Container, TService> factory)
		{
			lock (this.sync)
			{
				this.singletons.Remove(typeof(TService));
				this.factories[typeof(TService)] = c => factory(c);
			}
		}

		/// <summary>Registers TConcrete, built with its widest constructor and autowired, as TService.</summary>
		public void RegisterAs<TConcrete, TService>() where TConcrete : TService
		{
			lock (this.sync)
			{
				this.singletons.Remove(typeof(TService));
				this.factories[typeof(TService)] = c => c.CreateAutoWired(typeof(TConcrete));
			}
		}

		public void RegisterAutoWired<TService>()
		{
			RegisterAs<TService, TService>();
		}

		/// <summary>Registers a factory for a type known only at run time (e.g. IValidator&lt;TDto&gt;).</summary>
		public void RegisterType(Type serviceType, Type concreteType)
		{
			lock (this.sync)
			{
				this.singletons.Remove(serviceType);
				this.factories[serviceType] = c => c.CreateAutoWired(concreteType);
			}
		}

		public TService Resolve<TService>()
		{
			object instance;
			if (!TryResolve(typeof(TService), out instance))
				throw new ResolutionException(typeof(TService));
			return (TService)instance;
		}

		public TService TryResolve<TService>()
		{
			object instance;
			return TryResolve(typeof(TService), out instance) ? (TService)instance : default(TService);
		}

		public object TryResolve(Type type)
		{
			object instance;
			return TryResolve(type, out instance) ? instance : null;
		}

		public bool Exists(Type type)
		{
			lock (this.sync)
				return this.singletons.ContainsKey(type) || this.factories.ContainsKey(type);
		}

		private bool TryResolve(Type type, out object instance)
		{
			Func<Container, object> factory;
			lock (this.sync)
			{
				if (this.singletons.TryGetValue(type, out instance))
					return true;
				if (!this.factories.TryGetValue(type, out factory))
					return false;
			}
			instance = factory(this);
			lock (this.sync)
			{
				object existing;
				if (this.singletons.TryGetValue(type, out existing))
				{
					instance = existing;
				}
				else
				{
					this.singletons[type] = instance;
					this.created.Add(instance);
				}
			}
			return true;
		}

		/// <summary>
		/// Builds an instance of type with the constructor whose parameters the container can give the
		/// most of, then sets its public writable properties that the container can resolve.
		/// </summary>
		public object CreateAutoWired(Type type)
		{
			var ctor = type.GetConstructors()
				.OrderByDescending(c => c.GetParameters().Length)
				.FirstOrDefault(c => c.GetParameters().All(p => Exists(p.ParameterType)));
			if (ctor == null)
				throw new ResolutionException(type);
			var args = ctor.GetParameters().Select(p => TryResolve(p.ParameterType)).ToArray();
			var instance = ctor.Invoke(args);
			AutoWire(instance);
			return instance;
		}

		/// <summary>Sets each public writable property of instance whose type is registered and which is still null.</summary>
		public void AutoWire(object instance)
		{
			foreach (var prop in instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!prop.CanWrite || prop.GetIndexParameters().Length > 0 || prop.GetSetMethod() == null)
					continue;
				if (prop.PropertyType.IsValueType || prop.PropertyType == typeof(string) || !Exists(prop.PropertyType))
					continue;
				if (prop.CanRead && prop.GetValue(instance, null) != null)
					continue;
				prop.SetValue(instance, TryResolve(prop.PropertyType), null);
			}
		}

		/// <summary>Disposes what the container's factories made; instances registered as given stay with their owner.</summary>
		public void Dispose()
		{
			List<object> instances;
			lock (this.sync)
			{
				instances = this.created.ToList();
				this.created.Clear();
				this.singletons.Clear();
			}
			foreach (var disposable in instances.OfType<IDisposable>())
				disposable.Dispose();
		}
	}

	public class ResolutionException : Exception
	{
		public ResolutionException(Type missingServiceType)
			: base("Required dependency of type " + missingServiceType.FullName + " could not be resolved.")
		{
		}
	}
}
