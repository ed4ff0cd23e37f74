namespace RENLEREN.Common
{
    public delegate void ToStringRequestEventHandler(object sender, ToStringRequestEventArgs e);
}
