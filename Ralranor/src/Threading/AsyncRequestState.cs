namespace Ralranor.Threading
{
    /// <summary>
    /// Zustand eines asynchronen Vorgangs.
    /// </summary>
    public enum AsyncRequestState
    {
        /// <summary>
        /// Der Vorgang läuft.
        /// </summary>
        Pending,

        /// <summary>
        /// Der Vorgang ist beendet.
        /// </summary>
        Completed,

        /// <summary>
        /// Der Vorgang ist geschlossen.
        /// </summary>
        Closed
    }
}
