namespace RENLEREN.Logging
{
    public enum TextFileLogMode : int
    {
        Full = 0,

        Basic = 1
    }
}
