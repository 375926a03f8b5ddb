/*
 * Decides whether an upload task's Target names a supported application. It takes the text before
 * the first colon and compares it, ignoring case, with the fixed list.
 */
namespace ValvoNia.Model
{
    using System.Collections.Generic;

    public class SupportedApplications
    {
        private static readonly List<string> SupportedApps = new List<string> {
            "jira"
        };

        public static bool ConstainsSupportedApp(UploadingTask uploadingTask)
        {
            bool result = false;            
            // The inner return only leaves the lambda; result is captured, so its assignment is
            // visible after App.ExceptError returns. "JIRA:ABC-1" gives true, while "jira" with no
            // colon gives false.
            App.ExceptError(() => 
            {
                if (uploadingTask != null && uploadingTask.Target.Contains(":"))
                {
                    string targetPrefix = uploadingTask.Target.Split(':')[0];
                    foreach (string app in SupportedApps)
                    {
                        if (app.ToLower().Equals(targetPrefix.ToLower()))
                        {
                            result = true;
                            return;
                        }
                    }
                }
            });            
            return result;
        }
    }
}
