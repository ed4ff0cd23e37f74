using System;
using System.Linq;

namespace RENLEREN.Common
{
    /// <summary>
    /// Informs how string data can be processed before serialization
    /// </summary>
    [Flags]
    public enum PreSerializeOptions
    {
        /// <summary>
        /// Validade string data against XML Schema
        /// </summary>
        Validar = 1 << 0,

        /// <summary>
        /// Remove special characters that may cause query ( &lt; ; &gt; ; &quot ; &gt; etc ) or just remove then if they are not belong ASCII set ( from 0 to 127 )
        /// </summary>
        RemoverCaracteresEspeciais = 1 << 1,

        /// <summary>
        /// Removes new lines
        /// </summary>
        RemoverQuebrasLinha = 1 << 2,

        /// <summary>
        /// Remove espaçoes desnessarios, como quebra de linhar, tabulação e espaços duplicados
        /// </summary>
        RemoverEspacosDesnessarios = 1 << 3,

        /// <summary>
        /// Ignora os filhos da estrutura
        /// </summary>
        IgnorarElementosFilhos = 1 << 4,

        /// <summary>
        /// Trunca elementos que estão maiores do que o suportado no XSD
        /// </summary>
        TruncarTextosParaCaber = 1 << 5,
    }
}
