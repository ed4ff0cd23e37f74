using System;

namespace RENLEREN.Common.Types.Enums
{
    // Propriedades de ação dos Forms
    [Obsolete("Utilize o enumerador RENLEREN.Common.Enums.OpeningMode")]
    public enum AcaoForm
    {
        /// <summary>
        /// Declaration order sets the values: Incluir is 0 and Excluir is 3.
        /// </summary>
        Incluir,
        Alterar,
        Consultar,
        Excluir
    }
}
