/*
 * Marks objects that have a numeric surrogate key.
 */
namespace RENLEREN.Common.Types
{
    public interface ISurrogateKey
    {
        /// <summary>
        /// SurrogateKeyCleaner.CascadeClear sets this to 0.
        /// </summary>
        long ID { get; set; }
    }
}
