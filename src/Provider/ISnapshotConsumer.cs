namespace Source.Provider
{
    /// <summary>
    /// Receives the progress of a snapshot from the SnapshotManager
    /// </summary>
    public interface ISnapshotConsumer
    {
        /// <summary>
        /// Status 1 before a section, 0 when it was collected, -1 when it failed; false stops the run
        /// </summary>
        bool Report(string strSection, int intStatus, int intPercentage);

        string GetFilePath();

        void RunSilent();
    }
}
