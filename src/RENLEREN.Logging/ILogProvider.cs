/*
 * Contract for getting and replacing the LogManager returned by LogManager.Current.
 */
namespace RENLEREN.Logging
{
    public interface ILogProvider
    {
        LogManager Get();
        void Set(LogManager log);
    }
}
