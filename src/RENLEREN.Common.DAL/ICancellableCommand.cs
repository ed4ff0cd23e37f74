/*
 * Contract for a command that can be cancelled through Cancel.
 */
namespace RENLEREN.Common.DAL
{
	public interface ICancellableCommand
	{
		void Cancel();
	}
}
