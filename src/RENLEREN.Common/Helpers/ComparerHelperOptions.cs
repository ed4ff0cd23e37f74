using System;

namespace RENLEREN.Common.Helpers
{
    /// <summary>
    /// Opções de ComparerHelper.Equals.
    /// </summary>
    [Flags]
    public enum ComparerHelperOptions
    {
        /// <summary>
        /// None compares every property strictly; the flags combine with bitwise OR.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// Propriedades string nulas e vazias são consideradas iguais.
        /// </summary>
        StringNullOrEmptyAreEquals = 0x1,
    }
}
