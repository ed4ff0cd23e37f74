/*
 * Outcome of a request; Error is 0, so an unset value reads as Error.
 */
namespace RENLEREN.Common
{
    public enum ResquestStatus
    {
        Error = 0,
        Sucess = 1,
    }
}
