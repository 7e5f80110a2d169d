using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using TrackIt.Framework.Component;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// The configuration of one component, read from TrackIt.config beside the library.
	/// </summary>
	public sealed class ConfigurationManager
	{
		internal static readonly XElement Root =
			XDocument.Load(Path.Combine(AppContext.BaseDirectory, "TrackIt.config")).Root;

		private readonly DeploymentSpec _deploymentSpec;

		public ConfigurationManager(string componentName)
		{
			XElement spec = Root.Elements("Component")
				.Single(c => (string)c.Attribute("Name") == componentName).Element("DeploymentSpec");
			_deploymentSpec = new DeploymentSpec((string)spec.Attribute("ImplementationClass"),
				Enum.Parse<InstanceCreationStrategyType>((string)spec.Attribute("InstanceCreationStrategy")),
				(string)spec.Attribute("InterceptorClass"));
		}

		public DeploymentSpec DeploymentSpec
		{
			get { return _deploymentSpec; }
		}

		/// <summary>
		/// The connection string of the database that DBSession opens.
		/// </summary>
		public static string ConnectionString
		{
			get { return (string)Root.Element("Database").Attribute("ConnectionString"); }
		}
	}

	/// <summary>
	/// How a component is deployed: its implementation class, how instances of it are created, and
	/// its interceptor class (empty for the default).
	/// </summary>
	public sealed record DeploymentSpec(string ImplementationClass,
		InstanceCreationStrategyType InstanceCreationStrategy, string InterceptorClass);

	public static class RampComponentConfiguration
	{
		/// <summary>
		/// The framework's section of TrackIt.config, whose parameters name the strategy classes.
		/// </summary>
		public static ConfigurationSection GetComponentFrameworkConfigurationSection()
		{
			return new ConfigurationSection(ConfigurationManager.Root.Element("ComponentFramework"));
		}
	}

	/// <summary>
	/// An element of TrackIt.config; its parameters are child elements named by their Name attribute.
	/// </summary>
	public sealed class ConfigurationSection
	{
		private readonly XElement _element;

		internal ConfigurationSection(XElement element)
		{
			_element = element;
		}

		public ConfigurationSection GetParameter(string name)
		{
			return new ConfigurationSection(_element.Elements("Parameter")
				.Single(p => (string)p.Attribute("Name") == name));
		}

		public XAttribute GetAttribute(string name)
		{
			return _element.Attribute(name);
		}
	}
}
