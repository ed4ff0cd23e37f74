/*
 * Lists the connection, options, cache flag and ticket that one layer hands another.
 */
namespace RENLEREN.Common.BLL
{
    using SecurityCommons;

    public interface IBaseBllTable
    {
        ConnectionContext ConnectionContext { get; set; }
        LayerOptions Options { get; set; }
        bool CacheEnabled { get; set; }
        IAuthTicket AuthTicket { get; set; }
    }
}
