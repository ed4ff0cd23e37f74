namespace RENLEREN.Common
{
    public delegate void AcceptPendingChangeHandler(object sender, AcceptPendingChangeEventArgs e);

    /// <summary>
    /// Dados de uma alteração pendente de propriedade, que o manipulador pode aceitar, trocar ou cancelar.
    /// </summary>
    public class AcceptPendingChangeEventArgs : System.EventArgs
    {
        public AcceptPendingChangeEventArgs(string propertyName, object oldValue, object newValue)
        {
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string PropertyName { get; private set; }
        public object OldValue { get; private set; }
        /// <summary>
        /// Settable so a handler can replace the incoming value; PropertyName and OldValue stay
        /// fixed.
        /// </summary>
        public object NewValue { get; set; }
        /// <summary>
        /// When true, the owner drops the change and keeps its value.
        /// </summary>
        public bool CancelPendingChange { get; set; }
    }
}
