/*
 * Lets an object raise PendingChange, so that handlers can accept, replace or cancel a property
 * change.
 */
namespace RENLEREN.Common
{
    public interface IAcceptPendingChange
    {
        event AcceptPendingChangeHandler PendingChange;
    }
}
