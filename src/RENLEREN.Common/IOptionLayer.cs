/*
 * Exposes a read-write set of LayerOptions flags on an object.
 */
namespace RENLEREN.Common
{
    public interface IOptionLayer
    {
        LayerOptions Options { get; set; }
    }
}
