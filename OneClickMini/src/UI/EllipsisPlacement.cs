namespace OneClickMini.UI
{
    public enum EllipsisPlacement
    {
        /// <summary>
        /// Specifies ellipsis characters (…) that indicate removed characters are at the left of the remaining string.
        /// </summary>
        Left,

        /// <summary>
        /// Specifies the ellipsis character (…) that indicates removed characters are in the middle of the remaining string.
        /// </summary>
        Center,

        /// <summary>
        /// Specifies ellipsis characters (…) that indicate removed characters are at the right of the remaining string.
        /// </summary>
        Right,
    }
}
