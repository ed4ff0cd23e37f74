namespace RENLEREN.Common.Enums
{
    /// <summary>
    /// Determina a qual aplicativo o software que está executando pertence.
    /// </summary>
    public enum Aplicativos
    {
        /// <summary>
        /// No member is 0, so a default Aplicativos value matches no named application.
        /// </summary>
        WecDBClient = 1,
        WecDBWeb = 2,
        WecDBDataBase = 3,
    }
}
