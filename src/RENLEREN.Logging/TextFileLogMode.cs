/*
 * Full adds a header, source, category, ID, time, details and stack trace; Basic leaves them out.
 */
namespace RENLEREN.Logging
{
    public enum TextFileLogMode
    {
        Full = 0,

        Basic = 1
    }
}
