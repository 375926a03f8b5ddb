namespace ValvoNia.Model
{
    /// <summary>
    /// The state of one upload, as FileStatusConverter shows it.
    /// </summary>
    public enum Status
    {
        Ready,
        Uploading,
        Completed,
        Cancelled,
        Error
    }
}
