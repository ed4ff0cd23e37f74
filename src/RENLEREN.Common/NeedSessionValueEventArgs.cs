namespace RENLEREN.Common
{
    /// <summary>
    /// A handler supplies the value by setting e.Value; it stays null if none does.
    /// </summary>
    public delegate void NeedSessionValueEventHandler(NeedSessionValueEventArgs e);

    /// <summary>
    /// Pedido do valor de sessão de uma chave.
    /// </summary>
    public class NeedSessionValueEventArgs : System.EventArgs
    {
        public NeedSessionValueEventArgs(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
        public object Value { get; set; }
    }
}
