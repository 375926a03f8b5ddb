/*
 * Holds upload endpoint addresses and related file-name constants. The production upload URL is
 * rebuilt from App.ServerURL on every read, so it follows whatever server address the app holds at
 * that moment. The two fixed test URLs are built once, when the type initializes.
 */
namespace ValvoNia.Model
{
    internal class PublicConstants
    {

        private static readonly string TEST_BASE_URL = "http://203.0.113.10:8888/DornezoServerApi";
        private static readonly string JAVATEST_BASE_URL = "http://test-host.example:8090/DornezoServerApi";

        /// <summary>
        /// For a ServerURL of X this yields X followed by "/DornezoServerApi", with no separator
        /// check, so a trailing slash in X gives a double slash.
        /// </summary>
        private static string BaseUrl
        {
            get
            {
                return App.ServerURL + "/DornezoServerApi";
            }
        }

        /// <summary>
        /// Static readonly initializers run in textual order, so the base URL fields declared above
        /// must stay before these.
        /// </summary>
        public static readonly string DEBUG_URL_UPLOAD_SUPPORT_ATTACHMENT = TEST_BASE_URL + "/UploadSupportAttachment";
        public static readonly string JAVATEST_URL_UPLOAD_SUPPORT_ATTACHMENT = JAVATEST_BASE_URL + "/UploadSupportAttachment";
        /// <summary>
        /// Result is App.ServerURL followed by "/DornezoServerApi/UploadSupportAttachment".
        /// </summary>
        public static string UrlUploadSupportAttachment {  get  {  return BaseUrl + "/UploadSupportAttachment"; } }
        public static readonly string APIKEY_UPLOAD_SUPPORT_ATTACHMENT = "YOUR_API_KEY";
        /// <summary>
        /// The trailing backslash lets the list file name be appended directly.
        /// </summary>
        public static readonly string UPLOADING_FILE_LIST_TEMP_FOLDER = @"SCFileUploader\";
        public static readonly string UPLOADING_FILE_LIST_NAME = "current.txt";
    
    }
}
