/*
 * Keeps the server endpoints, uploader paths and fixed field labels used across the model. BaseUrl
 * and UrlApiPublic are getters recomputed from App.ServerURL on each access, so a later change to
 * App.ServerURL is picked up. The readonly fields are fixed when the type initializes.
 */
namespace SendSupportMessage.Model
{
    class PublicConstants
    {
        static string BaseUrl { get { return App.ServerURL + "/DornezoServerApi"; } }

        /// <summary>
        /// These are fixed endpoints that do not depend on App.ServerURL, unlike BaseUrl.
        /// </summary>
        static readonly string TEST_BASE_URL = "http://127.0.0.1:8080/DornezoServerApi";

        static readonly string JAVATEST_BASE_URL = "http://test-server.example:8080/DornezoServerApi";

        

        public static string UrlApiPublic { get { return BaseUrl + "/ApiPublic"; } }

        public static readonly string DEBUG_URL_API_PUBLIC = TEST_BASE_URL + "/ApiPublic";

        public static readonly string JAVATEST_URL_API_PUBLIC = JAVATEST_BASE_URL + "/ApiPublic";

        /// <summary>
        /// A relative path; SupportRequest appends it to the parent of the entry assembly's folder.
        /// </summary>
        public static readonly string SCFILEUPLOADER_EXE_FILENAME = "SCFileUploader\\SCFileUploader.exe";

        public static readonly string SendSupportMessage_TEMP_FOLDER = "SendSupportMessage\\";

        public static readonly string UPLOAD_FILE_LIST_FILENAME = "uploadFileList.txt";





        public static readonly string APIKEY_POSTPROCESSOR_REQUEST = "<POSTPROCESSOR_REQUEST_API_KEY>";

        public static readonly string AMOCRMMILLINGAXESCOUNTFIELD = "Оси";

        public static readonly string AMOCRMLATHEDRIVEUNITSFIELD = "Приводные блоки";

        public static readonly string AMOCRMLATHEYAXISFIELD = "Ось Y";

        public static readonly string AMOCRMLATHECOUNTERSPINDLEFIELD = "Противошпиндель";

        public static readonly string AMOCRMLATHEREVOLVERSINSTALLEDFIELD = "Установлено револьверов";

        public static readonly string AMOCRMROBOTRTKTASKFIELD = "Задача РТК";

        public static readonly string AMOCRMROBOTADDITIONALAXIS1FIELD = "Дополнительная ось 1";

        public static readonly string AMOCRMROBOTADDITIONALAXIS2FIELD = "Дополнительная ось 2";

        public static readonly string AMOCRMROBOTLINEARAXISFIELD = "Линейная ось/рельса";

        public static readonly string AMOCRMCOMMENTFIELD = "Комментарий";
    }
}
