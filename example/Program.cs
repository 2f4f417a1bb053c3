// The host's part: points the stand-in storage at a data folder, joins the service to the data portal
// stand-in, and sends one update for the given environment, or for all when none is given.
using AM.Services.Synchronization.Client;
using AM.Services.Synchronization.Models;
using AM.Services.Synchronization.Service;
using AutomationMachine.Data.BusinessObjects;
using AutomationMachine.Data.BusinessObjects.Dependencies;
using AutomationMachine.Data.BusinessObjects.Exceptions;
using AutomationMachine.Data.BusinessObjects.Utilities;
using AutomationMachine.Data.XmlPersistor;
using Newtonsoft.Json;
using Stubs;

EnvironmentXmlRepository.DataFolder = args[0];
var container = new DataManagerContainer();
ApplicationContext.Current.RegisterContext<IDataManagerContainer>(container);
var service = new AmSynchronizationService();
service.UpdateReceived += (_, e) => Console.WriteLine($"{e.Updates.Count} notice(s) received");
service.RefreshDtap();

using var portal = new DataPortalServer(body =>
	service.ReceiveUpdate(JsonConvert.DeserializeObject<List<Update>>(body, AmJsonSerializerSettings.GetSerializerSettings())!));
try
{
	await new AmSynchronizationServiceClient().SendUpdate(new()
	{
		new() { EnvironmentId = args.Length > 1 ? Guid.Parse(args[1]) : Guid.Empty }
	});
	foreach (var (id, manager) in container.Managers)
	{
		Console.WriteLine($"{id} {manager.Environment.Name}");
	}
}
catch (CommunicationException e)
{
	Console.WriteLine(e.Message);
}
