namespace RENLEREN.Common.Enums
{
    /// <summary>
    /// Define the status of a toggled state.
    /// </summary>
    public enum ToggleState
    {
        /// <summary>
        /// The state are undetermined.
        /// </summary>
        Undetermined = 0,
        /// <summary>
        /// The state are on.
        /// </summary>
        On = 1,
        /// <summary>
        /// The state are off.
        /// </summary>
        Off = 2
    }
}
