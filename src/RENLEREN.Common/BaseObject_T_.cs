using System;
using RENLEREN.Common.Helpers;

namespace RENLEREN.Common
{
    /// <summary>Base class for any object that uses common features of the application</summary>
    /// <typeparam name="T">The type of the base object.</typeparam>
    [Serializable]
    public abstract class BaseObject<T> : DisposableObject, ICloneable where T : class {
        public event ToStringRequestEventHandler ToStringRequest;

        #region ICloneable<T> Members

        /// <summary>Clones this instance.</summary>
        public virtual new T Clone() {
            return Clone(this);
        }

        /// <summary>Clones the specified object to clone.</summary>
        /// <param name="objToClone">The object to clone.</param>
        public static new T Clone(object objToClone) {
            // The cast throws InvalidCastException when the clone is not a T, for example when T
            // is not this object's type or a base of it.
            return (T)CloneHelper.Clone(objToClone);
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Explicit implementation, so callers holding an ICloneable still reach the virtual typed
        /// Clone and any override of it.
        /// </summary>
        object ICloneable.Clone() {
            return this.Clone();
        }

        #endregion

        /// <summary>
        /// Calls the overridable <see cref="BaseObject.ToString()"/> and returns the result.
        /// </summary>
        /// <returns>A System.String semantically equivalent to the current System.Object.</returns>
        /// <seealso cref="BaseObject.ToString()"/>
        public override string ToString() {
            // As in BaseObject, a subscribed handler's Text wins, and a null Text becomes an empty
            // string.
            if(ToStringRequest != null){
                var e = new ToStringRequestEventArgs();
                this.ToStringRequest(this, e);
                return e.Text ?? string.Empty;
            }
            return base.ToString();
        }
    }
}
