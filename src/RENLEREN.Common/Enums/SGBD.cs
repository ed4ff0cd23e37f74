/*
 * Database systems identified by explicit integer codes, with Outro as 0 for any other system.
 */
using RENLEREN.Common.Attributes;

namespace RENLEREN.Common.Enums
{
    public enum SGBD
    {
        Outro = 0,
        MicrosoftSQLServer = 1,
        MicrosoftAccess = 2,
        Oracle = 3,
        IBMDB2 = 4,
        PostgreSQL = 5,
        MySQL = 6,
        Firebird = 7,
        Dbisam = 8,
    }
}
