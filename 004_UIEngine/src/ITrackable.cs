namespace UI_Engine
{
    /// <summary>
    /// To track the elements
    /// </summary>
    internal interface ITrackable
    {
        /// <summary>
        /// True when the value differs from the one it was loaded with.
        /// </summary>
        bool IsRevised { get; }
        void ResetValue();
        void UndoChanges();
    }
}
