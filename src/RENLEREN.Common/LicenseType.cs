namespace RENLEREN.Common
{
    /// <summary>
    /// Especifica o tipo de licença emitida e como ela deve ser checada.
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// Licença Trial - Tem tempo limitado para uso e não precisa ser online para validar
        /// </summary>
        Trial = 1,

        /// <summary>
        /// Licença para clientes - Não precisa ser online para validar
        /// </summary>
        Full = 2,

        /// <summary>
        /// Licença de Distribuição (Para Box) - Não precisa ser online para validar.
        /// </summary>
        Distribution = 3,

        /// <summary>
        /// Licença de Desenvolvedor - Precisa ser validade online, pois não deve ser distribuída para usuários finais, que devem usar o runtime para os executar.
        /// </summary>
        Developer = 4,

        LimitedLv1 = 5,

        LimitedLv2 = 6,

        /// <summary>
        /// Value 7 is skipped, so a range check from 5 to 7 misses this member. No member is 0.
        /// </summary>
        LimitedLv3 = 8,
    }
}
