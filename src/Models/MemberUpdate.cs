/*
 * One changed member: its kind as text, its id, and the kind of change.
 */
namespace AM.Services.Synchronization.Models
{
	public class MemberUpdate
	{
		public string MemberType { get; set; }

		public Guid MemberId { get; set; }

		public UpdateType UpdateType { get; set; }

	}
}
