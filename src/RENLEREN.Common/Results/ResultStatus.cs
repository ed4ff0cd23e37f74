/*
 * None is the first member, so it is the value of an unset field.
 */
namespace RENLEREN.Common.Results
{
    public enum ResultStatus
    {
        None,
        Sucess,
        Error,
        Failed,
        Aborted,
    }
}
