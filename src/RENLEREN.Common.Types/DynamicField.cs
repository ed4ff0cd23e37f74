using System;
using RENLEREN.Common.Attributes;

namespace RENLEREN.Common.Types
{
    /// <summary>
    /// Class for iteration on BaseTypes instance properties
    /// </summary>
    public class DynamicField
    {
        /// <summary>
        /// Name of the property
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Type of the property
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// Value of the property
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Value of property as a enum
        /// </summary>
        public DataBase.FunctionValues FunctionValue { get; set; }

        /// <summary>
        /// DbColumn attribute of the property
        /// </summary>
        public DbColumn DbInfo { get; set; }
    }
}
