/*
 * Contract for turning a source string into a normalized string.
 */
namespace RENLEREN.Common
{
    public interface IStringNormalizer
    {
        string Normalize(string sourceText);
    }
}
