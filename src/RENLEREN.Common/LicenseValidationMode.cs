namespace RENLEREN.Common
{
    /// <summary>
    /// Especifica o modo de validação da licença, como endereço mac do computador ou o domínio onde a aplicação roda
    /// </summary>
    public enum LicenseValidationMode
    {
        /// <summary>
        /// Endereço MAC do Computador
        /// </summary>
        MacAddress = 1,
        /// <summary>
        /// Domínio Web onde a aplicação está rodando
        /// </summary>
        WebDomain = 2,
    }
}
