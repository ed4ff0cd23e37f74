namespace RENLEREN.Common
{
    public delegate void NeedSessionValueEventHandler(NeedSessionValueEventArgs e);
}
