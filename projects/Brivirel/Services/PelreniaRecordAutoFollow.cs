namespace Brivirel.Services
{
    /// <summary>
    /// Starts following, so a fresh log view scrolls with new output until the user scrolls away
    /// from the bottom.
    /// </summary>
    public sealed class PelreniaRecordAutoFollow
    {
        public bool IsFollowing { get; private set; } = true;

        // Decide whether the document should jump to the appended tail.
        public bool ShouldScrollOnAppend() => this.IsFollowing;

        // Called when the user scrolls; sync the flag with the viewport position.
        public void OnUserScroll(bool isAtBottom) => this.IsFollowing = isAtBottom;

        // Called after an explicit "go to end" so follow stays enabled.
        public void OnGoToEnd() => this.IsFollowing = true;
    }
}
