using System;
using System.Collections.Generic;

namespace TrackIt.Framework.Component
{
	/// <summary>
	/// Marks the implementation class of a component.
	/// </summary>
	public interface IComponentImpl
	{
	}

	public enum InstanceCreationStrategyType
	{
		Unknown,
		CreateOnceOnly,
		AlwaysCreate
	}

	public enum ComponentInstanceType
	{
		Unknown
	}

	/// <summary>
	/// Obtains the instance of a component's implementation class, created from the class name.
	/// </summary>
	public interface IInstanceCreationStrategy
	{
		object GetInstance(string className);
	}

	/// <summary>
	/// Creates each named class on the first call and returns that one instance on every later call.
	/// </summary>
	public sealed class SingletonInstanceCreationStrategy : IInstanceCreationStrategy
	{
		private readonly Dictionary<string, object> _instances = new Dictionary<string, object>();

		public object GetInstance(string className)
		{
			lock (_instances)
			{
				if (!_instances.TryGetValue(className, out object instance))
				{
					instance = Activator.CreateInstance(Type.GetType(className, true));
					_instances[className] = instance;
				}

				return instance;
			}
		}
	}

	/// <summary>
	/// Creates a new instance of the named class on every call.
	/// </summary>
	public sealed class AlwaysCreateInstanceCreationStrategy : IInstanceCreationStrategy
	{
		public object GetInstance(string className)
		{
			return Activator.CreateInstance(Type.GetType(className, true));
		}
	}

	/// <summary>
	/// Describes one instance of a component.
	/// </summary>
	public sealed record InstanceInformation(string InstanceId, string ComponentName, string ComponentKind,
		string ServiceName, string HostName, string HostUrl, string PortNumber, string ImplementationClass,
		string InstanceType, string Version);

	public enum SkipDbSessionCheckContext
	{
		Construct
	}

	/// <summary>
	/// Declares where a component needs no DBSession check.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SkipDbSessionCheckAttribute : Attribute
	{
		public SkipDbSessionCheckAttribute(SkipDbSessionCheckContext context)
		{
		}
	}
}
