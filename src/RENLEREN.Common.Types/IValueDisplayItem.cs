namespace RENLEREN.Common.Types
{
    // Item de listagem com valor e texto para exibição
    public interface IValueDisplayItem
    {
        /// <summary>
        /// Only getters here. ValueDisplayItem adds setters and returns an empty Display instead of
        /// null.
        /// </summary>
        object Value { get; }

        string Display { get; }
    }
}
