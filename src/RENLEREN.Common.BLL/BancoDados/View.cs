/*
 * Gives a view's definition text by schema and view name, passing both unchanged to the
 * data-access layer.
 */
namespace RENLEREN.Common.BLL.BancoDados
{
    public class View
    {
        public static string PegarDefinicao(ConnectionContext pConnection, string pSchemaName, string pViewName)
        {
            return RENLEREN.Common.DAL.BancoDados.View.GetViewDefinition(pConnection, pSchemaName, pViewName);
        }
        #region Construtor
        public View()
        {
            
        }
        #endregion
    }
}
