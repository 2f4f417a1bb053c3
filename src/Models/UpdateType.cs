/*
 * Kinds of change a member update can report; Unspecified is the zero default.
 */
namespace AM.Services.Synchronization.Models
{
	public enum UpdateType
	{
		Unspecified,
		Create,
		Delete,
		Update
	}
}
