/*
 * One synchronization message that names an environment and a DTAP and lists the member changes
 * under them.
 */
namespace AM.Services.Synchronization.Models
{
	public class Update
	{
		public Guid EnvironmentId { get; set; } //from {Guid.Empty} == all

		public Guid DtapId { get; set; }

		public List<MemberUpdate> Updates { get; set; }
	}
}
