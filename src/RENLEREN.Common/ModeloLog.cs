/*
 * Two log models numbered from 1, so the default value 0 matches no member.
 */
namespace RENLEREN.Common
{
    public enum ModeloLog
    {
        Modelo1 = 1,
        Modelo2 = 2,
    }
}
