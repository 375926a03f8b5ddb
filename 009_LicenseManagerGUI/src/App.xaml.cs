using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LicenseManagerGUI.Helpers;
using LicenseManagerGUI.Model.Comparators;
using LicenseManagerGUI.View;
using LicenseManagerLib.Controller.ApiConnector.Client_v2;
using LicenseManagerLib.Controller.AuthViaBrowserConnector;
using LicenseManagerLib.Controller.Log;
using LicenseManagerLib.Controller.NativeConnector;
using LicenseManagerLib.Model.ApiModel.Responses;
using LicenseManagerLib.Model.Common;
using LicenseManagerLib.Model.Dongle;
using LicenseManagerLib.Model.License;
using LicenseManagerLib.Model.Responses;
using LicenseManagerLib.Model.Settings;
using LicenseManagerLib.Model.User;
using LicenseManagerLocalizer.Properties;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace LicenseManagerGUI
{
    /// <summary>
    /// The licence manager: its pages, the signed-in user, the licences (files on this machine and the
    /// server's list) and the sign-in, licence and server operations the pages call. Licence files are
    /// read and bound by the native licence library (CAMLMConnector), server calls go to Licensor.
    /// </summary>
    public partial class App : Application
    {
        public static App Instance { get; private set; }

        /// <summary>
        /// Set by the "-startfirst" argument: the CAM program started the licence manager before itself,
        /// and "Run CAM" (exit code 1) hands back to it.
        /// </summary>
        public static bool StartLicenseManagerFirst { get; private set; }

        public User User { get; private set; } = new User();
        public List<License> Licenses { get; } = new List<License>();
        public List<Dongle> ConnectedDongles { get; private set; } = new List<Dongle>();
        /// <summary>Social accounts waiting to be linked to the account the user signs in with.</summary>
        public List<OAuthUser> OAuthUsersForLink { get; } = new List<OAuthUser>();
        public Licensor Licensor { get; } = new Licensor();
        public Personalizer Personalizer { get; } = new Personalizer();

        public View.Licenses LicensesPage { get; private set; }
        public SignIn SignInPage { get; private set; }
        public ActivateLicense ActivateLicensePage { get; private set; }
        public GenerateCMCode GenerateCMCodePage { get; private set; }
        public Help HelpPage { get; private set; }
        public ResetPassword ResetPasswordPage { get; private set; }
        public UserSettings UserSettingsPage { get; private set; }
        public RegisterPage RegisterPage { get; private set; }
        public RequestTrialPage RequestTrialPage { get; private set; }

        private long activeCamLicenseIdAtStart = -1;
        private static int RunningBlockerTasks;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Instance = this;
            StartLicenseManagerFirst = Array.Exists(e.Args, a => a.TrimStart('-', '/').Equals("startfirst", StringComparison.OrdinalIgnoreCase));
            DispatcherUnhandledException += (s, args) =>
            {
                Logger.Error(args.Exception);
                args.Handled = true;
            };

            LicensesPage = new View.Licenses();
            SignInPage = new SignIn();
            ActivateLicensePage = new ActivateLicense();
            GenerateCMCodePage = new GenerateCMCode();
            HelpPage = new Help();
            ResetPasswordPage = new ResetPassword();
            UserSettingsPage = new UserSettings();
            RegisterPage = new RegisterPage();
            RequestTrialPage = new RequestTrialPage();
            // The sign-in page lives in the licences page's pop-up.
            LicensesPage.FrameSignIn.Navigate(SignInPage);

            // A dongle plugged in or out reloads the dongles and their users.
            DongleHelper.StartScanForDongle(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    List<PersonDTO> users = LoadDonglesData();
                    LicensesPage.SetDongleUsersToComboBox(users);
                    SignInPage.SetDongleUsersToComboBox(users);
                });
                return false;
            });

            var window = new MainWindow();
            window.Closing += (s, args) => window.SaveWindowSettings();
            MainWindow = window;
            window.Show();
        }

        public delegate void LongProc();

        /// <summary>
        /// Runs the procedure on the thread pool; its exceptions are logged. With blockUI the main
        /// frame is disabled and the progress bar runs until the last blocking task ends.
        /// </summary>
        public static async Task RunLongTask(LongProc proc, bool blockUI = false)
        {
            if (blockUI)
                OnBlockerTask(+1);
            try
            {
                await Task.Run(() =>
                {
                    try
                    {
                        proc?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                });
            }
            finally
            {
                if (blockUI)
                    OnBlockerTask(-1);
            }
        }

        private static void OnBlockerTask(int change)
        {
            Current.Dispatcher.Invoke(() =>
            {
                RunningBlockerTasks += change;
                var window = (MainWindow)Current.MainWindow;
                if (window == null)
                    return;
                bool busy = RunningBlockerTasks > 0;
                window.LoadingProgressBar.IsIndeterminate = busy;
                window.LoadingProgressBar.Visibility = busy ? Visibility.Visible : Visibility.Hidden;
                if (busy)
                    window.BlockFrame();
                else
                    window.ReleaseFrame();
            });
        }

        /// <summary>
        /// Runs the action and logs what it throws instead of passing it on.
        /// </summary>
        public static void ExceptError(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public static void ShowMessageInForm(string message, bool isError)
        {
            Current.Dispatcher.Invoke(() =>
            {
                var window = (MainWindow)Current.MainWindow;
                window.WindowMessage.Text = message ?? "";
                window.WindowMessage.Foreground = isError ? Brushes.Red : (Brush)Current.Resources["BaseColor.DarkBlue"];
            });
        }

        public static void HideMessage()
        {
            ShowMessageInForm("", false);
        }

        public static Task<MessageDialogResult> ShowMetroMessageBox(string title, string message, MessageDialogStyle messageDialogStyle = MessageDialogStyle.Affirmative, string affirmativeBtnText = "", string negativeBtnText = "")
        {
            var metroDialogSettings = new MetroDialogSettings();
            // An empty text keeps the dialog's default caption for that button.
            if (affirmativeBtnText.Length > 0)
                metroDialogSettings.AffirmativeButtonText = affirmativeBtnText;
            if (negativeBtnText.Length > 0)
                metroDialogSettings.NegativeButtonText = negativeBtnText;
            return Current.Dispatcher.Invoke(() => ((MetroWindow)Current.MainWindow).ShowMessageAsync(title, message, messageDialogStyle, metroDialogSettings));
        }

        public void Navigate(Page page)
        {
            Dispatcher.Invoke(() => ((MainWindow)MainWindow).FrameMain.Navigate(page));
        }

        public Task<bool> IsOnline()
        {
            return Task.Run(IsOnlineSync);
        }

        public bool IsOnlineSync()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        // ---- Sign-in ----

        /// <summary>
        /// Signs in again with the login and secret kept by "remember me".
        /// </summary>
        public async Task LoadAndAuthorizeUser()
        {
            List<PersonDTO> users = LoadDonglesData();
            LicensesPage.SetDongleUsersToComboBox(users);
            SignInPage.SetDongleUsersToComboBox(users);
            if (Settings.SavedLogin.Length == 0)
                return;
            User.Login = Settings.SavedLogin;
            User.Pass = Settings.SavedPass;
            User.IsRememberMe = true;
            await Authorize();
        }

        /// <summary>
        /// Signs the user in with User.Login and User.Pass on the licence server.
        /// </summary>
        public async Task<AuthorizeResponseNewApi> Authorize()
        {
            AuthorizeResponseNewApi response = null;
            await RunLongTask(() => response = Licensor.Authorize(User), true);
            response ??= new AuthorizeResponseNewApi { message = Strings.ServerMsgUnavailableServer };
            User.IsAuthorized = response.success;
            if (response.success)
            {
                User.AccessToken = response.Token;
                LicensesPage.PopupSignIn.IsOpen = false;
            }
            return response;
        }

        /// <summary>
        /// Signs in through the browser; when that fails, the sign-in pop-up offers login, password
        /// and dongle instead.
        /// </summary>
        public async Task GetAuthorizeViaBrowser(CancellationTokenSource cancellationTokenSource)
        {
            ShowMessageInForm(Strings.MsgCompleteLoginInBrowser, false);
            try
            {
                await new BrowserAuthorizer().AuthorizeViaBrowser(User, cancellationTokenSource.Token);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            HideMessage();
            LicensesPage.PopupSignIn.IsOpen = !User.IsAuthorized;
        }

        /// <summary>
        /// Google and Facebook are offered by the browser sign-in's page.
        /// </summary>
        public async Task StartSocialAuthorization(OAUthProvider provider, CancellationTokenSource cancellationTokenSource)
        {
            Logger.Log("Sign in with " + provider);
            await GetAuthorizeViaBrowser(cancellationTokenSource);
        }

        public Task<Response> LinkSocialToUser(OAuthUser oAuthUser)
        {
            return Task.Run(() => Licensor.LinkSocialToUser(User, oAuthUser));
        }

        public Task<Response> ResetPassword(string loginOrEmail)
        {
            return Task.Run(() => Licensor.ResetPassword(loginOrEmail));
        }

        public Task SaveUser()
        {
            Settings.SavedLogin = User.Login;
            Settings.SavedPass = User.Pass;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Forgets the user and the server's licences; the licence files stay.
        /// </summary>
        public Task SignOut()
        {
            User = new User();
            Settings.SavedLogin = "";
            Settings.SavedPass = "";
            lock (Licenses)
            {
                Licenses.RemoveAll(l => l.LocalLicense == null);
                Licenses.ForEach(l => l.RemoteLicense = null);
            }
            LicensesPage.InvalidateAuthorization();
            LicensesPage.InvalidateLics(Licenses);
            return Task.CompletedTask;
        }

        // ---- Licences ----

        private License FindOrAddLicense(Predicate<License> match)
        {
            License license = Licenses.Find(match);
            if (license == null)
                Licenses.Add(license = new License());
            return license;
        }

        public async Task LoadLocalLicenses()
        {
            await RunLongTask(SimpleReloadLocalLicenses, true);
            if (activeCamLicenseIdAtStart < 0)
                activeCamLicenseIdAtStart = GetActiveCamLicense()?.Id ?? 0;
        }

        /// <summary>
        /// Reads every licence file (.stj, containers .stjc) of the licences folder through the native
        /// licence library and joins each to the server's entry of the same id.
        /// </summary>
        public void SimpleReloadLocalLicenses()
        {
            var localLicenses = new List<LocalLicense>();
            if (Directory.Exists(PublicConstants.CAM_LICENSES_DIR))
            {
                foreach (string file in Directory.GetFiles(PublicConstants.CAM_LICENSES_DIR))
                {
                    string extension = Path.GetExtension(file).ToLower();
                    LocalLicense local = extension == ".stjc" ? CAMLMConnector.GetContainerLicenseFromFile(file, User)
                        : extension == ".stj" ? CAMLMConnector.GetCAMLicenseFromFile(file, User) : null;
                    if (local != null)
                        localLicenses.Add(local);
                }
            }
            lock (Licenses)
            {
                Licenses.ForEach(l => l.LocalLicense = null);
                Licenses.RemoveAll(l => l.RemoteLicense == null);
                foreach (LocalLicense local in localLicenses)
                    FindOrAddLicense(l => l.LocalLicense == null && l.RemoteLicense.Id == local.Id).LocalLicense = local;
            }
            InvalidateBtnRunCAM();
        }

        /// <summary>
        /// Joins the signed-in user's server licences to the licence files of the same id.
        /// </summary>
        public async Task LoadRemoteLicenses(bool showSub)
        {
            if (!User.IsAuthorized)
                return;
            List<RemoteLicense> remoteLicenses = new List<RemoteLicense>();
            await RunLongTask(() => remoteLicenses = Licensor.GetRemoteLicenses(User, 30), true);
            lock (Licenses)
            {
                Licenses.ForEach(l => l.RemoteLicense = null);
                Licenses.RemoveAll(l => l.LocalLicense == null);
                foreach (RemoteLicense remote in remoteLicenses)
                    FindOrAddLicense(l => l.RemoteLicense == null && l.LocalLicense.Id == remote.Id).RemoteLicense = remote;
            }
            LicensesPage.InvalidateLics(Licenses);
            LicensesPage.InvalidateAuthorization(showSub);
        }

        public async Task LoadRemoteLicensesAndActivateOptimal()
        {
            await LoadRemoteLicenses(true);
            if (!ActivateOptimalLicense())
                Logger.Log("ActivateOptimalLicense: false");
        }

        public async Task RefreshAllLicenses()
        {
            await RunLongTask(SimpleReloadLocalLicenses, true);
            await LoadRemoteLicenses(true);
            LicensesPage.InvalidateLics(Licenses);
            LicensesPage.CheckForInvalidLics();
        }

        public Task<RemoteLicense> GetRemoteLicenseById(long id)
        {
            if (!User.IsAuthorized)
                return Task.FromResult<RemoteLicense>(null);
            return Task.Run(() => Licensor.GetRemoteLicense(User, id, 10));
        }

        public void AddLicense(License license)
        {
            lock (Licenses)
            {
                Licenses.RemoveAll(l => l != license && l.Id == license.Id);
                if (!Licenses.Contains(license))
                    Licenses.Add(license);
            }
            InvalidateBtnRunCAM();
            LicensesPage.InvalidateLics(Licenses);
        }

        public License GetActiveCamLicense()
        {
            return Licenses.Find(l => !l.IsContainer() && l.LocalLicense != null && l.LocalLicense.IsActive);
        }

        public bool IsActivatedLicenseForCAMExists()
        {
            License active = GetActiveCamLicense();
            return active != null && active.LocalLicense.LocalStatus == LocalStatus.LICENSE_AVAILABLE;
        }

        /// <summary>
        /// "Run CAM" is enabled only while an activated CAM licence exists.
        /// </summary>
        public void InvalidateBtnRunCAM()
        {
            Dispatcher.Invoke(() =>
            {
                var window = (MainWindow)MainWindow;
                if (IsActivatedLicenseForCAMExists())
                    window.EnableBtnRunCAM();
                else
                    window.DisableBtnRunCAM();
            });
        }

        /// <summary>
        /// Makes the first licence file that can be activated the CAM program's licence, account
        /// licences first.
        /// </summary>
        public bool ActivateOptimalLicense()
        {
            string volumeSN = Kernel32Connector.GetVolumeSN();
            List<License> candidates = Licenses.FindAll(l => !l.IsContainer() && l.LocalLicense != null && l.CanBeActivated(User, ConnectedDongles, volumeSN));
            candidates.Sort(new LicAccountFirstComparer());
            foreach (License license in candidates)
            {
                if (SetActiveLicense(license.LocalLicense))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Has the native licence library make the file the one the CAM program uses; one CAM licence
        /// is active at a time, containers each on their own.
        /// </summary>
        public bool SetActiveLicense(LocalLicense localLicense)
        {
            if (localLicense == null || !CAMLMConnector.SetActiveLicenseFile(localLicense.FileName))
                return false;
            if (localLicense is CAMLicense)
                Licenses.ForEach(l => { if (l.LocalLicense is CAMLicense) l.LocalLicense.IsActive = false; });
            localLicense.IsActive = true;
            InvalidateBtnRunCAM();
            return true;
        }

        /// <summary>
        /// Gets the server licence's file for this machine and reads it; false when the licence can't
        /// be activated here or the server gives no file.
        /// </summary>
        public async Task<bool> ActivateLicense(License license)
        {
            if (!license.CanBeActivated(User, ConnectedDongles, Kernel32Connector.GetVolumeSN()))
                return false;
            string fileName = null;
            await RunLongTask(() => fileName = Licensor.DownloadLicense(User, license.Id, PublicConstants.CAM_LICENSES_DIR), true);
            if (fileName == null)
                return false;
            license.LocalLicense = license.IsContainer() ? CAMLMConnector.GetContainerLicenseFromFile(fileName, User) : CAMLMConnector.GetCAMLicenseFromFile(fileName, User);
            return license.LocalLicense != null;
        }

        /// <summary>
        /// Binds a dongle licence to its connected dongle, a NetLock licence to the server of the
        /// settings.
        /// </summary>
        public bool PreparingLicenseForActivation(ref License license)
        {
            if (license == null || license.LocalLicense == null)
                return false;
            LocalLicense local = license.LocalLicense;
            string activationData;
            ProtectionType kind = ProtectionTypeConverter.FromString(license.ProtectionType);
            if (kind == ProtectionType.Dongle)
            {
                Dongle dongle = ConnectedDongles.Find(d => d.Id.Equals(local.SN) || d.Id.Equals(local.KeyId));
                if (dongle == null)
                    return false;
                activationData = dongle.Id;
            }
            else if (kind == ProtectionType.NETLOCK)
            {
                var server = Settings.NetLockServerInfo;
                activationData = (server.HostAddress.Length > 0 ? server.HostAddress : server.HostName) + ":" + server.Port;
            }
            else
            {
                return false;
            }
            return CAMLMConnector.ActivateLicenseFile(local.FileName, activationData);
        }

        public bool ActivateSoftLicense(ref License license, string activationCode)
        {
            return license != null && license.LocalLicense != null && CAMLMConnector.ActivateLicenseFile(license.LocalLicense.FileName, activationCode);
        }

        /// <summary>
        /// Deletes the files of licences the server marks deleted; run before the server's list is
        /// loaded, so only licence files are checked.
        /// </summary>
        public async Task CheckDeletedOnServer()
        {
            if (!User.IsAuthorized)
                return;
            foreach (License license in Licenses.FindAll(l => l.LocalLicense != null))
            {
                RemoteLicense remote = await GetRemoteLicenseById(license.Id);
                if (remote != null && remote.RemoteStatus == RemoteStatus.DELETED)
                {
                    ExceptError(() => File.Delete(license.LocalLicense.FileName));
                    Licenses.Remove(license);
                }
            }
            InvalidateBtnRunCAM();
        }

        /// <summary>
        /// Gets the files of the user's subscription licences bound to this machine that are not here yet.
        /// </summary>
        public async Task SyncSubLicsAsync(User user)
        {
            if (!PublicConstants.IsDistSupportSubscription || !user.IsAuthorized)
                return;
            string volumeSN = Kernel32Connector.GetVolumeSN();
            List<RemoteLicense> remoteLicenses = await Task.Run(() => Licensor.GetRemoteLicenses(user, 30));
            foreach (RemoteLicense remote in remoteLicenses)
            {
                if (remote.Bind && remote.KeyId.Trim().Equals((volumeSN ?? "").Trim(), StringComparison.OrdinalIgnoreCase) && !Licenses.Exists(l => l.LocalLicense != null && l.Id == remote.Id))
                {
                    var license = new License { RemoteLicense = remote };
                    if (await ActivateLicense(license))
                        AddLicense(license);
                }
            }
        }

        /// <summary>
        /// Shows the subscription's remaining time and, when it has run out, offers to renew it.
        /// </summary>
        public async Task CheckSubscription()
        {
            if (!PublicConstants.IsDistSupportSubscription || !User.IsAuthorized)
                return;
            LicensesPage.InvalidateAuthorization(true);
            if (LicensesPage.GetSubRemainingDays().Equals("Expired"))
            {
                MessageDialogResult result = await ShowMetroMessageBox(Strings.MsgTitleSubExpired, Strings.MsgSubRenew, MessageDialogStyle.AffirmativeAndNegative, Strings.BtnPay, Strings.BtnLater);
                if (result == MessageDialogResult.Affirmative)
                    OpenSubscriptionLink(FindSubscriptionId());
            }
        }

        /// <summary>
        /// The subscription is that of the active CAM licence.
        /// </summary>
        public int FindSubscriptionId()
        {
            return (int)(GetActiveCamLicense()?.Id ?? 0);
        }

        public void OpenSubscriptionLink(int subscriptionId)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://shop.cam-vendor.example/subscription/" + subscriptionId,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// On closing: when the CAM program's licence changed while it runs, it must restart.
        /// </summary>
        public async void CheckIfChangedCamLicense(bool needClose)
        {
            long activeId = GetActiveCamLicense()?.Id ?? 0;
            if (!StartLicenseManagerFirst && activeCamLicenseIdAtStart >= 0 && activeId != activeCamLicenseIdAtStart)
                await ShowMetroMessageBox(Strings.MsgTitleLicChanged, Strings.MsgMustRestartCAM);
            if (needClose)
                MainWindow.Close();
        }

        public async Task GetPcInfoAsync()
        {
            string info = await Task.Run(() => Environment.MachineName + ", " + Environment.OSVersion + ", volume " + Kernel32Connector.GetVolumeSN());
            Logger.Log("PC: " + info);
        }

        // ---- Dongles ----

        /// <summary>
        /// Reads the connected dongles and gives the persons whose logins they hold.
        /// </summary>
        public List<PersonDTO> LoadDonglesData()
        {
            ConnectedDongles = CAMLMConnector.GetConnectedDongles();
            var persons = new List<PersonDTO>();
            foreach (Dongle dongle in ConnectedDongles)
            {
                foreach (string login in dongle.Users)
                {
                    if (!persons.Exists(p => p.Login == login))
                        persons.Add(new PersonDTO { Login = login, Name = login });
                }
            }
            return persons;
        }

        public bool ConnectedDonglesConstainsLicenseKeyId(string keyId)
        {
            return ConnectedDongles.Exists(d => d.Id.Equals(keyId));
        }
    }
}
