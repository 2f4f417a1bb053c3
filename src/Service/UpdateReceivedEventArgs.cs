/*
 * Event payload that hands UpdateReceived handlers the same list object that ReceiveUpdate
 * received.
 */
namespace AM.Services.Synchronization.Service
{
	public class UpdateReceivedEventArgs
	{
		public List<Models.Update> Updates { get; set; }

		public UpdateReceivedEventArgs(List<Models.Update> updates)
		{
			Updates = updates;
		}
	}
}
