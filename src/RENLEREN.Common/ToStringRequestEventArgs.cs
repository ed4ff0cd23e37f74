namespace RENLEREN.Common
{
    public delegate void ToStringRequestEventHandler(object sender, ToStringRequestEventArgs e);

    /// <summary>
    /// Pedido do texto que representa o objeto.
    /// </summary>
    public class ToStringRequestEventArgs : System.EventArgs
    {
        /// <summary>
        /// Null unless a handler of the request assigns it.
        /// </summary>
        public string Text { get; set; }
    }
}
