/*
 * Holds three boolean options that all start false and that Reset sets back to false; nothing in
 * this class reads them.
 */
namespace RENLEREN.Common
{
    public class ConnectionContextConfiguration
    {
        public bool GravarTodosCampos { get; set; }
        public bool PermitirValoreExplicitosEmCampoAutoIncremment { get; set; }
        public bool ForcarInsert { get; set; }
        public void Reset()
        {
            this.ForcarInsert = false;
            this.PermitirValoreExplicitosEmCampoAutoIncremment = false;
            this.GravarTodosCampos = false;
        }
    }
}
