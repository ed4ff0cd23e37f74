using System;
using RENLEREN.Common.Helpers;

namespace RENLEREN.Common
{
    /// <summary>Base class for any object that uses common features of the application</summary>
    [Serializable]
    public abstract class BaseObject : DisposableObject, ICloneable {
        public event ToStringRequestEventHandler ToStringRequest;

        #region ICloneable Members

        /// <summary>Clones this instance.</summary>
        public virtual object Clone() {
            return Clone(this);
        }

        /// <summary>Clones the specified object to clone.</summary>
        /// <param name="objToClone">The object to clone.</param>
        public static object Clone(object objToClone) {
            // The kind of copy made is decided by CloneHelper.
            return CloneHelper.Clone(objToClone);
        }

        #endregion

        /// <summary>
        /// Calls the overridable <see cref="BaseObject.ToString()"/> and returns the result.
        /// </summary>
        /// <returns>A System.String semantically equivalent to the current System.Object.</returns>
        /// <seealso cref="BaseObject.ToString()"/>
        public override string ToString() {
            // Once any handler is subscribed, its Text replaces the default text.
            if(ToStringRequest != null){
                var e = new ToStringRequestEventArgs();
                this.ToStringRequest(this, e);
                // With several handlers, all share one args object and the last assignment wins. A
                // null Text becomes an empty string, never null.
                return e.Text ?? string.Empty;
            }
            // With no subscribers, the base class implementation is used.
            return base.ToString();
        }
    }
}
