namespace RENLEREN.Common.Enums
{
    /// <summary>
    /// Helps manage CSS and JavaScript arrays when rendering them
    /// </summary>
    public enum CssOrJavaScript
    {

        /// <summary>
        /// CSS code must be rendered
        /// </summary>
        CSS,

        /// <summary>
        /// JavaScript code must be rendered
        /// </summary>
        JavaScript,

    }

}
