/*
 * Applies incoming synchronization batches to the shared application context. ReceiveUpdate first
 * raises UpdateReceived with the whole batch, then for each update either rebuilds one
 * environment's manager or reloads the whole DTAP. Environment managers are built from environment
 * repositories and registered in the IDataManagerContainer held by ApplicationContext.Current.
 * RefreshDtap also replaces the IAmDtapRepository registered in that context.
 */
using AM.Services.Synchronization.Contracts;
using AM.Services.Synchronization.Models;
using AutomationMachine.Data.BusinessObjects;
using AutomationMachine.Data.BusinessObjects.Dependencies;
using AutomationMachine.Data.BusinessObjects.Utilities;
using AutomationMachine.Data.Domain.Models.Environment;
using AutomationMachine.Data.Domain.Persistence;
using AutomationMachine.Data.Types;
using AutomationMachine.Data.XmlPersistor;
using AutomationMachine.Data.XmlPersistor.Dtap;

namespace AM.Services.Synchronization.Service
{
	public class AmSynchronizationService : IAmSynchronizationService
	{

		public event UpdateReceivedHandler UpdateReceived;

		public delegate void UpdateReceivedHandler(object sender, UpdateReceivedEventArgs e);

		/// <inheritdoc />
		public void ReceiveUpdate(List<Update> request)
		{
			var args = new UpdateReceivedEventArgs(request);
			// Handlers run before any refresh below, so they see the batch before the context
			// changes.
			OnUpdateReceived(args);

			foreach (var update in request)
			{
				// A set environment id with an empty DTAP id targets one environment. Every other
				// combination, including both ids empty, reloads the full DTAP, once for each such
				// update in the batch.
				if (update.EnvironmentId != Guid.Empty && update.DtapId == Guid.Empty)
				{
					if (update.Updates is not null && update.Updates.Any())
					{
						// one of the environments has changed; member updates need no refresh here
					}
					else
					{
						//refresh the whole datamanager
						ApplicationContext.Current.GetContext<IDataManagerContainer>().Unregister(update.EnvironmentId);
						// The old manager is unregistered first, so the container then holds the
						// newly built manager for this id.
						RefreshDataManager(update.EnvironmentId);
					}
				}
				else
				{
					//refresh the dtap to see if there are any new 
					RefreshDtap();
				}
			}
		}

		private void RefreshDataManager(Guid environmentId)
		{
			//reregister the environment?
			RegisterEnvironmentManager(environmentId);

			// The DTAP repository is refreshed after the manager is registered, so the repository
			// refresh runs with the new manager in place.
			ApplicationContext.Current.GetContext<IAmDtapRepository>().RefreshEnvironment(environmentId);
		}

		protected virtual void OnUpdateReceived(UpdateReceivedEventArgs e)
		{
			// Checking for subscribers avoids invoking a null delegate when no handler is
			// attached.
			if (UpdateReceived is not null)
			{
				UpdateReceived(this, e);
			}
		}

		public void RefreshDtap()
		{
			var dtapRepository = new DtapXmlRepository();

			var environments = dtapRepository.GetAllEnvironments();

			//reregister all environment managers?
			foreach (var environment in environments)
			{
				RegisterEnvironmentManager((Guid)environment.Id);
			}

			// Registered only after every environment manager is rebuilt, this new repository
			// replaces the one in the context.
			ApplicationContext.Current.RegisterContext<IAmDtapRepository>(dtapRepository);
		}

		private void RegisterEnvironmentManager(Guid environmentId)
		{
			var environmentRepository = EnvironmentXmlRepository.RereadFromEnvironmentId(environmentId, "");

			var environmentManager =
			   EnvironmentManager.GetEnvironmentManager(
				   new AMObject(environmentId, environmentRepository.GetEnvironmentName()),
				   environmentRepository);

			// Register is called after building the manager from the repository's environment name
			// and the given id.
			ApplicationContext.Current.GetContext<IDataManagerContainer>().Register(environmentManager);
		}
	}
}
