namespace Calvobex.GoogleMap.Styles
{
    /// <summary>
    /// The arrow types.
    /// </summary>
    public enum ArrowStyleOption
    {
        /// <summary>
        /// The arrow shown on the start with an arrow pointing backward.
        /// </summary>
        BackwardClosedArrow,

        /// <summary>
        /// The arrow shown on the start with an arrow pointing backward..
        /// </summary>
        BackwardOpenArrow,

        /// <summary>
        /// The arrow shown on the start/end is a round dot.
        /// </summary>
        Circle,

        /// <summary>
        /// The arrow shown on the end with an arrow pointing forward.
        /// </summary>
        ForwardClosedArrow,

        /// <summary>
        /// The arrow shown on the end with an arrow pointing forward.
        /// </summary>
        ForwardOpenArrow
    }
}
