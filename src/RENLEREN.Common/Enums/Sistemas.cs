namespace RENLEREN.Common.Enums
{
    /// <summary>
    /// Identifica o código das aplicações do sistema WecDB.
    /// </summary>
    public enum Sistemas
    {
        /// <summary>
        /// WecDB Client (Aplicação Windows Forms)
        /// </summary>
        WecDB = 1
    }
}
