/*
 * Contract for the sending side, which pushes batches of updates to the synchronization endpoint.
 */
using AM.Services.Synchronization.Models;

namespace AM.Services.Synchronization.Contracts
{
	public interface IAmSynchronizationServiceClient
	{
		public Task SendUpdate(List<Update> request);
	}
}
