/*
 * Contract for the receiving side: apply a batch of updates, or reload the whole DTAP structure.
 */
using AM.Services.Synchronization.Models;
using AutomationMachine.Data.Domain.Models.Environment;

namespace AM.Services.Synchronization.Contracts
{
	public interface IAmSynchronizationService
	{
		public void ReceiveUpdate(List<Update> request);
		public void RefreshDtap();
	}
}
