/*
 * Exercises the synchronization service and client against the XML storage and the in-process
 * portal server. Each test gets a fresh temporary data folder holding two environment files,
 * registers its own container as the IDataManagerContainer context and calls RefreshDtap, so every
 * test starts with both environments loaded. State is read back two ways: Name looks at the
 * managers in the container, and Stored looks at the environments held by the IAmDtapRepository
 * context. DataFolder and ApplicationContext.Current are static, so each constructor run replaces
 * what the previous test set.
 */
using AM.Services.Synchronization.Client;
using AM.Services.Synchronization.Models;
using AM.Services.Synchronization.Service;
using AutomationMachine.Data.BusinessObjects;
using AutomationMachine.Data.BusinessObjects.Dependencies;
using AutomationMachine.Data.BusinessObjects.Exceptions;
using AutomationMachine.Data.BusinessObjects.Utilities;
using AutomationMachine.Data.Domain.Persistence;
using AutomationMachine.Data.XmlPersistor;
using AutomationMachine.Data.XmlPersistor.Dtap;
using Newtonsoft.Json;
using Stubs;
using Xunit;

public class SynchronizationTests : IDisposable
{
	private readonly Guid first = Guid.NewGuid(), second = Guid.NewGuid();
	private readonly DataManagerContainer container = new();
	private readonly AmSynchronizationService service = new();

	public SynchronizationTests()
	{
		// Set before Store and RefreshDtap, because both build file paths from DataFolder; Dispose
		// deletes this same folder.
		EnvironmentXmlRepository.DataFolder = Directory.CreateTempSubdirectory().FullName;
		Store(first, "Development");
		Store(second, "Test");
		// Registered before RefreshDtap so that the managers it loads land in this test's
		// container, which Name and the last test read.
		ApplicationContext.Current.RegisterContext<IDataManagerContainer>(container);
		service.RefreshDtap();
	}

	public void Dispose() => Directory.Delete(EnvironmentXmlRepository.DataFolder, true);

	/// <summary>
	/// Writes the name as the root element's text, the form the repository reads back; calling it
	/// again overwrites the file, which is how tests rename an environment on disk.
	/// </summary>
	private static void Store(Guid id, string name) =>
		File.WriteAllText(Path.Combine(EnvironmentXmlRepository.DataFolder, $"{id}.xml"), $"<environment>{name}</environment>");

	/// <summary>
	/// Throws KeyNotFoundException when no manager is registered for the id.
	/// </summary>
	private string Name(Guid id) => container.Managers[id].Environment.Name;

	/// <summary>
	/// Sorted so the assertions do not depend on dictionary order.
	/// </summary>
	private static List<string> Stored() =>
		((DtapXmlRepository)ApplicationContext.Current.GetContext<IAmDtapRepository>()).GetAllEnvironments().Select(e => e.Name).Order().ToList();

	[Fact]
	public async Task SendUpdate_PostsTheBatchThroughThePortalToTheService()
	{
		List<Update>? received = null;
		service.UpdateReceived += (_, e) => received = e.Updates;
		// The server runs the handler before it closes the response, so once SendUpdate returns,
		// received is already set, even though the server is disposed right after.
		using (new DataPortalServer(body => service.ReceiveUpdate(JsonConvert.DeserializeObject<List<Update>>(body, AmJsonSerializerSettings.GetSerializerSettings())!)))
		{
			await new AmSynchronizationServiceClient().SendUpdate(new()
			{
				new() { EnvironmentId = first },
				new() { DtapId = second, Updates = new() { new() { MemberId = first, UpdateType = UpdateType.Delete } } }
			});
		}
		// Order and fields survive the JSON round trip: index 0 is the environment update, and
		// index 1 is the DTAP update carrying one delete.
		Assert.Equal(first, received![0].EnvironmentId);
		Assert.Equal(second, received[1].DtapId);
		Assert.Equal(UpdateType.Delete, received[1].Updates.Single().UpdateType);
	}

	[Fact]
	public async Task SendUpdate_ThrowsOnAnErrorReplyAndWhenNoPortalListens()
	{
		// The empty message checks that the error text still ends with "information: " when the
		// reply body is empty.
		foreach (var message in new[] { "refused", "" })
		{
			// Using var disposes the listener at the end of each pass, so the next pass can bind
			// the same prefix and, after the loop, nothing listens.
			using var portal = new DataPortalServer(_ => throw new Exception(message));
			var error = await Assert.ThrowsAsync<CommunicationException>(() => new AmSynchronizationServiceClient().SendUpdate(new()));
			Assert.EndsWith("information: " + message, error.Message);
		}
		// With no server listening, the connection failure must also surface as a
		// CommunicationException.
		await Assert.ThrowsAsync<CommunicationException>(() => new AmSynchronizationServiceClient().SendUpdate(new()));
	}

	[Fact]
	public void ReceiveUpdate_TellsSubscribersThenRereadsTheNamedEnvironment()
	{
		var request = new List<Update> { new() { EnvironmentId = first } };
		List<Update>? told = null;
		string? nameWhenTold = null;
		// Captures the name at notification time to show that subscribers run before the reread.
		service.UpdateReceived += (_, e) => (told, nameWhenTold) = (e.Updates, Name(first));
		// The file changes on disk first, so only a reread can make Name return "Renamed".
		Store(first, "Renamed");

		service.ReceiveUpdate(request);

		// The very list passed in reaches subscribers, not a copy.
		Assert.Same(request, told);
		Assert.Equal("Development", nameWhenTold);
		Assert.Equal("Renamed", Name(first));
		Assert.Equal(new[] { "Renamed", "Test" }, Stored());
	}

	[Fact]
	public void ReceiveUpdate_KeepsAnEnvironmentWithMemberUpdatesAndReloadsAllOtherwise()
	{
		Store(first, "Renamed");
		// An environment update that carries member updates leaves the loaded manager unchanged,
		// even though its file changed.
		service.ReceiveUpdate(new() { new() { EnvironmentId = first, Updates = new() { new() } } });
		Assert.Equal("Development", Name(first));

		var third = Guid.NewGuid();
		Store(third, "Production");
		// An update with no ids reloads everything: the new third file gets a manager, and first
		// picks up the earlier rename.
		service.ReceiveUpdate(new() { new() });
		Assert.Equal("Production", Name(third));
		Assert.Equal("Renamed", Name(first));
	}

	[Fact]
	public void RefreshDtap_RegistersEveryStoredEnvironment()
	{
		Assert.Equal(new[] { "Development", "Test" }, container.Managers.Values.Select(m => m.Environment.Name).Order());
		Assert.Equal(new[] { "Development", "Test" }, Stored());
	}
}
