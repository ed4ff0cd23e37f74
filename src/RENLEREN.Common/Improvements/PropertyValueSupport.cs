namespace RENLEREN.Common.Improvements
{
    /// <summary>
    /// Objeto que responde ele mesmo à leitura de uma propriedade por nome (ComparerHelper, CloneHelper).
    /// Como os chamadores o leem: handled = true, o valor retornado é usado; false, o chamador lê a propriedade.
    /// </summary>
    public interface IGetPropertyValueSupport
    {
        /// <summary>
        /// handled is an out parameter, so every path must assign it; with handled = false the
        /// returned value is ignored.
        /// </summary>
        object GetPropertyValue(string propertyName, out bool handled);
    }

    /// <summary>
    /// Objeto que responde ele mesmo à gravação de uma propriedade por nome (ComparerHelper, CloneHelper).
    /// Como os chamadores o leem: handled = true, o objeto gravou; false, o chamador grava a propriedade.
    /// </summary>
    public interface ISetPropertyValueSupport
    {
        void SetPropertyValue(string propertyName, object value, out bool handled);
    }
}
