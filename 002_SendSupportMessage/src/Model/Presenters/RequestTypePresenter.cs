/*
 * Builds list items for the six RequestType values. Each item has a header, a body text and an
 * image path taken from a shared static list. Each list entry stores the header and the content
 * joined by the "[@]" marker, and the constructor splits the entry back into the two parts. The
 * list order follows RequestType: SupportRequest, BugInfo, ProjectAssistance, LicenseIssues,
 * NewFunctionalityRequest, PostProcessorRequest. ChangeRequestTypeSupportHeader rewrites entry 0
 * of the shared list, so only presenters built after the call see the new header.
 */
using System;
using System.Collections.Generic;
using SendSupportMessageLocalization.Properties;

namespace SendSupportMessage.Model.Presenters
{
    public class RequestTypePresenter
    {
        public string Header { get; private set; }
        public string Description { get; private set; }
        public string Image { get; private set; }
        public RequestType Value { get; private set; }

        /// <summary>
        /// Property RequestTypeDescriptions to display request type item on UI
        /// </summary>
        private static readonly List<string> RequestTypeDescriptions =  new List<string>
                                                                        {
                                                                            Strings.RequestTypeSupportHeader + "[@]" + Strings.RequestTypeSupportContent,
                                                                            Strings.RequestTypeBugHeader + "[@]" + Strings.RequestTypeBugContent,
                                                                            Strings.RequestTypeProjectAssistanceHeader + "[@]" + Strings.RequestTypeProjectAssistanceContent,
                                                                            Strings.RequestTypeLicIssuesHeader + "[@]" + Strings.RequestTypeLicIssuesContent,
                                                                            Strings.RequestTypeNewFuncHeader + "[@]" + Strings.RequestTypeNewFuncContent,
                                                                            Strings.RequestTypePostProcessorHeader + "[@]" + Strings.RequestTypePostProcessorContent
                                                                        };

        /// <summary>
        /// Constructor for request type presenter object
        /// </summary>
        /// <param name="requestType">Get RequestType enum parameter</param>
        public RequestTypePresenter(RequestType requestType)
        {
            string description = GetDescription(requestType);
            // Uses ordinal search, which finds the first "[@]" exactly, so a header must not
            // contain that marker itself.
            int separatorIndex = description.IndexOf("[@]", StringComparison.Ordinal);

            // Create list item selected
            Value = requestType;
            Header = description.Substring(0, separatorIndex);
            // Everything after the three-character marker becomes the content. For
            // "Bug[@]Details", separatorIndex is 3, so the content starts at 6 with length 13 - 3
            // - 3 = 7, giving "Details".
            Description = description.Substring(separatorIndex + 3, description.Length - separatorIndex - 3);
            Image = string.Format("pack://application:,,,/Images/{0}.svg", requestType.ToString());
        }

        /// <summary>
        /// Change request type support header to correct request type header at English
        /// </summary>
        /// <param name="newHeader">New request type support header</param>
        public static void ChangeRequestTypeSupportHeader(string newHeader)
        {
            // Only the header part changes; the content is read again from Strings. Presenters
            // created earlier keep their old Header.
            RequestTypeDescriptions[0] = newHeader + "[@]" + Strings.RequestTypeSupportContent;
        }
        public static string GetDescription(RequestType requestType)
        {
            // A value greater than Count yields an empty string.
            if (RequestTypeDescriptions.Count < (int)requestType)
            {
                return "";
            }
            return RequestTypeDescriptions[(int)requestType];
        }
    }
}
