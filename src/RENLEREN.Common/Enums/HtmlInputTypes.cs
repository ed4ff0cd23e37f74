namespace RENLEREN.Common.Enums
{
    /// <summary>
    /// Lista os tipos de entrada suportados pelos campos do HTML5
    /// </summary>
    public enum HtmlInputTypes
    {
        /// <summary>
        /// Values are explicit and contiguous from 0 to 13, so a new type can take 14 without
        /// renumbering.
        /// </summary>
        Text = 0,

        Search = 1,

        Tel = 2,

        Url = 3,

        Email = 4,

        DateTime = 5,

        Date = 6,

        Month = 7,

        Week = 8,

        Time = 9,

        DateTimeLocal = 10,

        Number = 11,

        Range = 12,

        Color = 13,
    }
}
