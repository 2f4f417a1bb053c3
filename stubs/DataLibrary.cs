// Stand-in for the outside data library (AutomationMachine.Data.*): only the members that src/ calls,
// with each environment stored as <id>.xml, holding its name, in DataFolder.
using System.Xml.Linq;
using AutomationMachine.Data.BusinessObjects;
using AutomationMachine.Data.Domain.Models.Environment;
using AutomationMachine.Data.Domain.Persistence;
using AutomationMachine.Data.Types;
using AutomationMachine.Data.XmlPersistor;
using Newtonsoft.Json;

namespace AutomationMachine.Data.Api
{
	public class DataPortalHttpClient : IDisposable
	{
		public static string BaseAddress { get; set; } = "http://localhost:8731/";

		public HttpClient HttpClient { get; } = new() { BaseAddress = new Uri(BaseAddress) };

		public void Dispose() => HttpClient.Dispose();
	}

	public static class DataPortalWebApiUrl
	{
		public static string GetSynchronizationPostRelativeUrl() => "api/synchronization/";
	}
}

namespace AutomationMachine.Data.BusinessObjects.Exceptions
{
	public class CommunicationException : Exception
	{
		public CommunicationException(string message, Exception? inner = null) : base(message, inner) { }
	}
}

namespace AutomationMachine.Data.BusinessObjects.Utilities
{
	public static class AmJsonSerializerSettings
	{
		public static JsonSerializerSettings GetSerializerSettings() => new();
	}
}

namespace AutomationMachine.Data.BusinessObjects
{
	public class ApplicationContext
	{
		public static ApplicationContext Current { get; } = new();

		private readonly Dictionary<Type, object> contexts = new();

		public T GetContext<T>() => (T)contexts[typeof(T)];

		public void RegisterContext<T>(T context) => contexts[typeof(T)] = context!;
	}

	public class EnvironmentManager
	{
		public required AMObject Environment { get; init; }

		public required EnvironmentXmlRepository Repository { get; init; }

		public static EnvironmentManager GetEnvironmentManager(AMObject environment, EnvironmentXmlRepository repository) =>
			new() { Environment = environment, Repository = repository };
	}
}

namespace AutomationMachine.Data.BusinessObjects.Dependencies
{
	public interface IDataManagerContainer
	{
		void Register(EnvironmentManager manager);

		void Unregister(Guid environmentId);
	}

	public class DataManagerContainer : IDataManagerContainer
	{
		public Dictionary<Guid, EnvironmentManager> Managers { get; } = new();

		public void Register(EnvironmentManager manager) => Managers[manager.Environment.Id] = manager;

		public void Unregister(Guid environmentId) => Managers.Remove(environmentId);
	}
}

namespace AutomationMachine.Data.Types
{
	public record AMObject(Guid Id, string Name);
}

namespace AutomationMachine.Data.Domain.Models.Environment
{
	public record AmEnvironment(Guid? Id, string Name);
}

namespace AutomationMachine.Data.Domain.Persistence
{
	public interface IAmDtapRepository
	{
		void RefreshEnvironment(Guid environmentId);
	}
}

namespace AutomationMachine.Data.XmlPersistor
{
	public class EnvironmentXmlRepository
	{
		public static string DataFolder { get; set; } = "Data";

		private readonly string name;

		private EnvironmentXmlRepository(string name) => this.name = name;

		public static EnvironmentXmlRepository RereadFromEnvironmentId(Guid environmentId, string unused) =>
			new(XElement.Load(Path.Combine(DataFolder, $"{environmentId}.xml")).Value);

		public string GetEnvironmentName() => name;
	}
}

namespace AutomationMachine.Data.XmlPersistor.Dtap
{
	public class DtapXmlRepository : IAmDtapRepository
	{
		private readonly Dictionary<Guid, AmEnvironment> environments = Directory
			.GetFiles(EnvironmentXmlRepository.DataFolder, "*.xml")
			.Select(file => Read(Guid.Parse(Path.GetFileNameWithoutExtension(file))))
			.ToDictionary(environment => (Guid)environment.Id!);

		public List<AmEnvironment> GetAllEnvironments() => environments.Values.ToList();

		public void RefreshEnvironment(Guid environmentId) => environments[environmentId] = Read(environmentId);

		private static AmEnvironment Read(Guid id) =>
			new(id, EnvironmentXmlRepository.RereadFromEnvironmentId(id, "").GetEnvironmentName());
	}
}
