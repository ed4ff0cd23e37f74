/*
 * Exposes a string-keyed dictionary of extra values attached to an object.
 */
using System.Collections.Generic;

namespace RENLEREN.Common
{
    public interface IExtensible
    {
        IDictionary<string, object> ExtendedData { get; }
    }
}
