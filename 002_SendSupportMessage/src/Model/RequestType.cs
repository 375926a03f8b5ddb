namespace SendSupportMessage.Model
{
    /// <summary>
    /// Types of requests, available for user
    /// </summary>
    public enum RequestType
    {
        /// <summary>
        /// The numeric values index RequestTypeDescriptions, so members must keep that list's
        /// order.
        /// </summary>
        SupportRequest,
        BugInfo,
        ProjectAssistance,
        LicenseIssues,
        NewFunctionalityRequest,
        PostProcessorRequest
    }
}
