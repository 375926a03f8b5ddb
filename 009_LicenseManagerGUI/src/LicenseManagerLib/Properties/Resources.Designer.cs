namespace LicenseManagerLib.Properties {
    /// <summary>
    /// The pages the sign-in's loopback listener serves to the browser; the _ency and _ru pages are
    /// those distributions' own.
    /// </summary>
    public class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        internal Resources() {
        }

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("LicenseManagerLib.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static string auth_loader {
            get {
                return ResourceManager.GetString("auth_loader");
            }
        }

        public static string auth_loader_ency {
            get {
                return ResourceManager.GetString("auth_loader_ency");
            }
        }

        public static string auth_loader_ru {
            get {
                return ResourceManager.GetString("auth_loader_ru");
            }
        }

        public static string auth_success {
            get {
                return ResourceManager.GetString("auth_success");
            }
        }

        public static string auth_success_ency {
            get {
                return ResourceManager.GetString("auth_success_ency");
            }
        }

        public static string auth_success_ru {
            get {
                return ResourceManager.GetString("auth_success_ru");
            }
        }

        public static string login_success {
            get {
                return ResourceManager.GetString("login_success");
            }
        }

        public static string login_success_ency {
            get {
                return ResourceManager.GetString("login_success_ency");
            }
        }

        public static string login_success_ru {
            get {
                return ResourceManager.GetString("login_success_ru");
            }
        }

        public static string logout_success {
            get {
                return ResourceManager.GetString("logout_success");
            }
        }

        public static string logout_success_ency {
            get {
                return ResourceManager.GetString("logout_success_ency");
            }
        }

        public static string logout_success_ru {
            get {
                return ResourceManager.GetString("logout_success_ru");
            }
        }
    }
}
