/*
 * Log message categories; the implicit values start at 0 with SQL.
 */
namespace RENLEREN.Common
{
    public enum TipoMensagemLog
    {
        SQL,
        ERROR,
        DEBUG,
        Info,
    }
}
