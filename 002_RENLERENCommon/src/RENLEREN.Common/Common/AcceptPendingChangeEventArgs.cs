namespace RENLEREN.Common
{
    public delegate void AcceptPendingChangeHandler(object sender, AcceptPendingChangeEventArgs e);
}
