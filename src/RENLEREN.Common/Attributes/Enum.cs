namespace RENLEREN.Common.Attributes
{

    /// <summary>
    /// Determines how the value which the attribute has been declared will be clone when cloned (the entity)
    /// </summary>
    public enum CloneType
    {

        /// <summary>
        /// Indicates that the value will be copied by its value
        /// </summary>
        ByVal = 0,

        /// <summary>
        /// Indicates that the value will be copied by its reference
        /// </summary>
        ByReference = 1,

    }

}
