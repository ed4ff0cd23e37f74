/*
 * Reads the stored SQL text of one PostgreSQL view by querying pg_views for a schema and view
 * name, returning the single scalar as a string.
 */
using System;
using System.Linq;
using System.Text;

namespace RENLEREN.Common.DAL.BancoDados
{
    public class View
    {
        /// <summary>
        /// Retorna o código da view
        /// </summary>
        /// <param name="pSchemaName">nome da schema</param>
        /// <param name="pViewName">nome da view</param>
        /// <returns></returns>
        public static string GetViewDefinition(ConnectionContext pConnection, string pSchemaName, string pViewName)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT definition::TEXT FROM pg_views");
            // Single quotes are doubled so a name like o'x stays inside the literal; a null name
            // formats as an empty literal ''.
            sql.AppendFormat(" WHERE schemaname = '{0}'", pSchemaName?.Replace("'", "''"));
            sql.AppendFormat(" AND viewname = '{0}'", pViewName?.Replace("'", "''"));

            DataProvider dbProvider = new DataProvider(pConnection);
            return (string)dbProvider.ExecuteScalar(sql.ToString());
        }
    }
}
