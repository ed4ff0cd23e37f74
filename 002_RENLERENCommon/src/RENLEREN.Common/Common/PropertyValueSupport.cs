namespace RENLEREN.Common.Improvements
{
    /// <summary>
    /// Objeto que responde ele mesmo à leitura de uma propriedade por nome (ComparerHelper, CloneHelper).
    /// </summary>
    public interface IGetPropertyValueSupport
    {
        object GetPropertyValue(string propertyName, out bool handled);
    }

    /// <summary>
    /// Objeto que responde ele mesmo à gravação de uma propriedade por nome (ComparerHelper, CloneHelper).
    /// </summary>
    public interface ISetPropertyValueSupport
    {
        void SetPropertyValue(string propertyName, object value, out bool handled);
    }
}
