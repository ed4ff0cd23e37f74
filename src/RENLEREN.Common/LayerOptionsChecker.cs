/*
 * Exposes three LayerOptions flags of a layer as booleans; each property reads _layer.Options
 * again on every access, so later changes to the layer's options are seen.
 */
namespace RENLEREN.Common
{
    /// <summary>
    /// Lê as opções (LayerOptions) de uma camada.
    /// </summary>
    public class LayerOptionsChecker
    {
        private readonly IOptionLayer _layer;

        public LayerOptionsChecker(IOptionLayer layer)
        {
            _layer = layer;
        }

        public bool UpdateAllFields { get { return _layer.Options.HasFlag(LayerOptions.UpdateAllFields); } }

        public bool EnableExplicitIDs { get { return _layer.Options.HasFlag(LayerOptions.EnableExplicitIDs); } }

        public bool InsertAllFields { get { return _layer.Options.HasFlag(LayerOptions.InsertAllFields); } }
    }
}
