/*
 * Shows a loaded license file and activates it in one of three ways, chosen by its protection
 * type: Soft with an activation code, Dongle with a connected hardware key, or NETLOCK with a
 * server address and port. ChangeLic_Click reads the chosen file in the background and adds remote
 * data when the app is online. It then calls Page_Loaded, which rebuilds the presenter and labels
 * and shows the grid and button for that protection type. For dongles it also starts a one-second
 * timer that lists the connected keys. The three activation methods follow one sequence: prepare
 * the license once and remember success in a flag, call SetActiveLicense, reload LocalLicense from
 * its file, then call AddLicense and go to the licenses page. Server discovery and the connection
 * test fill Ip and Port, and netlock activation saves them to Settings before it prepares the
 * license.
 */
using LicenseManagerGUI.Model.Presenters;
using LicenseManagerLib.Controller.Log;
using LicenseManagerLib.Controller.NativeConnector;
using LicenseManagerLib.Model.Common;
using LicenseManagerLib.Model.Netlock;
using LicenseManagerLib.Model.License;
using License = LicenseManagerLib.Model.License.License;
using LicenseManagerLib.Model.Settings;
using LicenseManagerLocalizer.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using static LicenseManagerGUI.App;

namespace LicenseManagerGUI.View
{
    /// <summary>
    /// Interaction logic for ActivateLicense.xaml
    /// </summary>
    public partial class ActivateLicense : Page
    {
        /// <summary>
        /// Set inside the background task and read after it finishes. Once it is true, later clicks
        /// skip PreparingLicenseForActivation and go straight to SetActiveLicense.
        /// </summary>
        private bool PreparedForActivationDongle = false;
        /// <summary>
        /// Holds the result of ActivateSoftLicense. Once it is true, later clicks do not send the
        /// activation code again.
        /// </summary>
        private bool preparedForActivationSoft = false;
        /// <summary>
        /// A new source is created on each find-server run and cancelled by
        /// BtnCancelFindingServer_Click. It is null until the first search starts.
        /// </summary>
        private CancellationTokenSource FindServerCancellationToken;
        /// <summary>
        /// Same role as the dongle flag, for PreparingLicenseForActivation in the netlock path.
        /// </summary>
        public bool PreparedForActivationNetlock = false;

        /// <summary>
        /// The license being displayed. ChangeLic_Click replaces it, and each activation method
        /// works through a local alias passed by ref.
        /// </summary>
        public License License { get; set; }

        public LicensePresenter LicensePresenter { get; set; }

        /// <summary>
        /// An empty value stops soft activation with a prompt. Spaces are removed before the code
        /// is sent.
        /// </summary>
        public string ActivationCode { get; set; } = "";

        /// <summary>
        /// Holds either a host address or a host name. Page_Loaded prefers the stored address:
        /// HostAddress "" with HostName "srv" gives Ip "srv".
        /// </summary>
        public string Ip { get; set; } = "";

        /// <summary>
        /// Stays 10099 until Page_Loaded copies the saved port, or until the connection test or
        /// discovery writes a new one. A value of 0 blocks netlock activation.
        /// </summary>
        public int Port { get; set; } = 10099;

        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so the handler can write to TbDongleInfo
        /// and the button directly.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer DongleTimer = new System.Windows.Threading.DispatcherTimer();

        public ActivateLicense()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any exception while reading the file, casting to LocalLicense or fetching remote data
        /// ends in the invalid-file message.
        /// </summary>
        private async void ChangeLic_Click(object sender, RoutedEventArgs e)
        {
            App.HideMessage();
            OpenFileDialog open = new OpenFileDialog();
            // The dialog opens in the licenses folder and lists the two license extensions, with
            // an option to show all files.
            open.InitialDirectory = PublicConstants.CAM_LICENSES_DIR;
            open.Filter = "License Files|*.stj;*.stjc|All files (*.*)|*.*";
            open.Title = Strings.MsgSelectLicFile;
            var result = open.ShowDialog();
            if (result == true)
            {
                try
                {
                    // проверяем по расширению лицензия получаемая на сервере или локальная потом получаем ее
                    await RunLongTask(() =>
                    {
                        // The extension is lowercased and tested with Contains. ".STJC" therefore
                        // uses the container reader, while ".stj" or any other extension picked
                        // through "All files" uses the CAM reader.
                        if (Path.GetExtension(open.FileName).ToLower().Contains("stjc"))
                        {
                            License = new License() { LocalLicense = (LocalLicense)CAMLMConnector.GetContainerLicenseFromFile(open.FileName, App.Instance.User) };
                        }
                        else
                        {
                            License = new License() { LocalLicense = (LocalLicense)CAMLMConnector.GetCAMLicenseFromFile(open.FileName, App.Instance.User) };
                        }
                    }, true);

                        // Remote data is requested only when online. When offline, RemoteLicense
                        // keeps whatever value the new License object holds, and the checks below
                        // run on local data alone.
                        if (await App.Instance.IsOnline())
                        {
                            License.RemoteLicense = await App.Instance.GetRemoteLicenseById(License.Id);    
                        }

                    // A license whose source is New returns here, before Page_Loaded. The labels
                    // are therefore not rebuilt, although the License property was already
                    // replaced above.
                    if (License.LicenseSource == LicenseSource.New)
                    {
                        App.ShowMessageInForm(Strings.MsgNotSupported, true);
                        return;
                    }
                    else
                    {
                        // A Cloud license makes the app navigate to the licenses page, yet this
                        // page is still refreshed by the Page_Loaded call below.
                        if (ProtectionTypeConverter.FromString(License.ProtectionType) == ProtectionType.Cloud)
                        {
                            App.Instance.Navigate(App.Instance.LicensesPage);
                        }
                    }
                    // Page_Loaded is reused as a refresh. It builds a new presenter from the new
                    // License and reselects the visible grid.
                    Page_Loaded(sender, e);
                    // Forces a redraw of the remaining-time label after its content changed.
                    LicenseRemaining.InvalidateVisual();
                }
                catch
                {
                    App.ShowMessageInForm(Strings.MsgInvalidFile, true);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the protection type is Soft. A null License or a failure in
        /// FromString is logged here. Because the called method is async void, exceptions raised
        /// after its first await do not come back to this catch.
        /// </summary>
        private void BtnActivateSoftware_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                App.HideMessage();
                if (ProtectionTypeConverter.FromString(License.ProtectionType) == ProtectionType.Soft)
                {
                    ActivateSoftPtLicenseAsync();
                    return;
                }
            }
            catch (Exception ex)
            {
                LicenseManagerLib.Controller.Log.Logger.Error(ex);
            }
        }

        private void BtnActivateDongle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stops the timer so the one-second refresh cannot toggle BtnActivateDongle during
                // activation. It is restarted only when an exception reaches the catch.
                DongleTimer.Stop();
                App.HideMessage();
                if (ProtectionTypeConverter.FromString(License.ProtectionType) == ProtectionType.Dongle)
                {
                    ActivateDonglePtLicense();
                    return;
                }
            }
            catch (Exception ex)
            {
                DongleTimer.Start();
                LicenseManagerLib.Controller.Log.Logger.Error(ex);
            }
        }

        private void BtnActivateNetlock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                App.HideMessage();
                // Only NETLOCK licenses pass on to ActivateNetlockPtLicense. Other types return
                // without any message.
                if (ProtectionTypeConverter.FromString(License.ProtectionType) == ProtectionType.NETLOCK)
                {
                    ActivateNetlockPtLicense();
                    return;
                }
            }
            catch (Exception ex)
            {
                LicenseManagerLib.Controller.Log.Logger.Error(ex);
            }
        }

        // прорисовка содержимого страницы лицензии
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new presenter is built from the current License on every load. The Get…
                // methods below read from it.
                LicensePresenter = new LicensePresenter(License);
                LicenseHeader.Content = GetLicenseHeader();
                LicenseProducts.Content = GetLicenseProducts();
                LicenseType.Content = GetLicenseType();
                LicenseProtectionType.Content = GetLicenseProtectionType();
                LicenseRemaining.Content = GetLicenseRemaining();

                // FromString is evaluated again for each branch. A type that matches none of the
                // three shows no activation grid.
                if (ProtectionTypeConverter.FromString(License.ProtectionType) == ProtectionType.Dongle)
                {
                    BtnActivateDongle.IsEnabled = true;
                    ShowActivateDongleBtn();
                    ShowDongleActivationGrid();
                    // Fills the key list at once, so it appears before the first tick one second
                    // later.
                    UpdateDonglesInfoText();   // показываем в таймере какие ключи подключены

                    // Each tick reruns the list, so plugging in or removing a key updates the
                    // button within about a second.
                    DongleTimer.Tick += (s, args) =>
                    {
                        UpdateDonglesInfoText();
                    };
                    DongleTimer.Interval = new TimeSpan(0, 0, 1);
                    DongleTimer.Start();
                }
                else if (ProtectionTypeConverter.FromString(License.ProtectionType) == ProtectionType.Soft)
                {
                    ShowSoftActivationGrid();
                }
                else if (ProtectionTypeConverter.FromString(License.ProtectionType) == ProtectionType.NETLOCK)
                {
                    BtnActivateNetlock.IsEnabled = true;
                    ShowAcrivateNetLockBtn();
                    ShowNetlockActivationGrid();
                    // Both values come from the saved settings, so the last server used for
                    // netlock activation is offered again.
                    string tmpIp = Settings.NetLockServerInfo.HostAddress;
                    string tmpHostname = Settings.NetLockServerInfo.HostName;
                    this.Ip = (tmpIp.Length > 0) ? tmpIp : tmpHostname;
                    this.Port = Settings.NetLockServerInfo.Port;
                }
                this.DataContext = null;  // это освобождает даталист от ссылок на объекты старой лицензии
                // Setting the context back to the page makes ActivationCode, Ip and Port available
                // to bindings on this object.
                this.DataContext = this;
            }
            catch (Exception ex)
            {
                // A failure during refresh is shown to the user as well as logged, unlike the
                // activation button handlers, which only log.
                App.ShowMessageInForm(ex.Message, true);
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Rebuilds the text as one "Id - Type" line for each connected dongle. The activate button
        /// is enabled only if a dongle's Id equals the license's SN or KeyId. With keys A and B and
        /// KeyId "B", the button is enabled; with no keys the text is empty and the button is
        /// disabled. The button is made visible either way.
        /// </summary>
        private void UpdateDonglesInfoText()
        {
            TbDongleInfo.Text = "";
            bool existConnectedKeys = false;
            foreach (LicenseManagerLib.Model.Dongle.Dongle dongle in App.Instance.ConnectedDongles)
            {
                TbDongleInfo.Text += dongle.Id + " - " + dongle.Type.ToString() + Environment.NewLine;
                // A null License or LocalLicense leaves the button disabled, but the list of keys
                // is still shown.
                if (License!=null && License.LocalLicense!=null)
                {
                    if (dongle.Id.Equals(License.LocalLicense.SN) || dongle.Id.Equals(License.LocalLicense.KeyId))
                    {
                        existConnectedKeys = true;
                    }
                }
            }
            BtnActivateDongle.IsEnabled = existConnectedKeys;
            BtnActivateDongle.Visibility = Visibility.Visible;
            TbDongleInfo.InvalidateVisual();
        }

        private void DetectDongleBtn_Click(object sender, RoutedEventArgs e)
        {
            // Lets the user refresh the key list at once instead of waiting for the next tick.
            UpdateDonglesInfoText();  // показываем в таймере какие ключи подключены
        }

        /// <summary>
        /// Preparation runs in the background and only while the flag is false. It receives the
        /// alias by ref, so it may replace the License object being activated.
        /// </summary>
        private async void ActivateDonglePtLicense()
        {
            if (License != null && License.LocalLicense != null)
            {
                License licenseForActivation = License;
                await RunLongTask(() =>
                {
                    if (!PreparedForActivationDongle)
                    {
                        PreparedForActivationDongle = App.Instance.PreparingLicenseForActivation(ref licenseForActivation);
                    };
                }, true);
                // If preparation failed, the user sees the activation error. If SetActiveLicense
                // returns false, the method ends without navigating.
                if (PreparedForActivationDongle)
                {
                    if (App.Instance.SetActiveLicense(licenseForActivation.LocalLicense))
                    {
                        // Reloads LocalLicense from its file after activation. The reader is
                        // chosen by IsContainer, so the license added below carries the state now
                        // stored in the file.
                        await RunLongTask(() =>
                        {
                            if (licenseForActivation.IsContainer())
                            {
                                licenseForActivation.LocalLicense = (LocalLicense)CAMLMConnector.GetContainerLicenseFromFile(licenseForActivation.LocalLicense.FileName, App.Instance.User);
                            }
                            else
                            {
                                licenseForActivation.LocalLicense = (LocalLicense)CAMLMConnector.GetCAMLicenseFromFile(licenseForActivation.LocalLicense.FileName, App.Instance.User);
                            }
                        }, true);
                        // Registers the activated license and leaves this page. Both happen only
                        // after the reload has finished.
                        App.Instance.AddLicense(licenseForActivation);
                        App.Instance.Navigate(App.Instance.LicensesPage);
                    }
                }
                else
                {
                    App.ShowMessageInForm(Strings.MsgActivLicError, true);
                }
            }
            else
            {
                App.ShowMessageInForm(Strings.MsgInvalidFile, true);
            }
        }

        /// <summary>
        /// Returns early with a prompt when no code was entered. Unlike the other two paths, this
        /// one does not use the flag guard through RunLongTask.
        /// </summary>
        private async void ActivateSoftPtLicenseAsync()
        {
            if (ActivationCode.Equals(""))
            {
                App.ShowMessageInForm(Strings.MsgEnterActivationCode, true);
                return;
            }
            if (License != null && License.LocalLicense != null)
            {
                License licenseForActivation = License;
                if (!preparedForActivationSoft)
                {
                    // Runs on the UI thread. Spaces are removed first, so "AB12 CD34" is sent as
                    // "AB12CD34". A false result leaves the flag false, so a corrected code can be
                    // tried again.
                    preparedForActivationSoft = App.Instance.ActivateSoftLicense(ref licenseForActivation, ActivationCode.Replace(" ", ""));
                };
                if (preparedForActivationSoft)
                {
                    if (App.Instance.SetActiveLicense(licenseForActivation.LocalLicense))
                    {
                        // The same reload-then-add sequence as the dongle path, and it runs only
                        // after SetActiveLicense succeeds.
                        await RunLongTask(() =>
                        {
                            if (licenseForActivation.IsContainer())
                            {
                                licenseForActivation.LocalLicense = (LocalLicense)CAMLMConnector.GetContainerLicenseFromFile(licenseForActivation.LocalLicense.FileName, App.Instance.User);
                            }
                            else
                            {
                                licenseForActivation.LocalLicense = (LocalLicense)CAMLMConnector.GetCAMLicenseFromFile(licenseForActivation.LocalLicense.FileName, App.Instance.User);
                            }
                        }, true);
                        App.Instance.AddLicense(licenseForActivation);
                        App.Instance.Navigate(App.Instance.LicensesPage);
                    }
                }
                else
                {
                    // Shown whenever ActivateSoftLicense returned false.
                    App.ShowMessageInForm(Strings.MsgIncorrectActivationCode, true);
                }
            }
            else
            {
                App.ShowMessageInForm(Strings.MsgInvalidFile, true);
            }
        }

        /// <summary>
        /// Joins the server-unavailable text and the check-settings text with one space into a
        /// single error message.
        /// </summary>
        public void ShowNeedChangeServerInfo()
        {
            string warningmsg = $"{Strings.MsgServerUnavailable} {Strings.MsgCheckAndEditServerInfo}";
            App.ShowMessageInForm(warningmsg, true);
        }

        /// <summary>
        /// Tests the current Ip and Port. The helper returns the port that answered, or 0. UI
        /// changes go through Dispatcher.BeginInvoke because the awaited work inside RunLongTask
        /// may resume off the UI thread.
        /// </summary>
        private async void BtnTestConnection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                App.HideMessage();
                // An empty Ip stops the test with a prompt; Port is not checked here.
                if (!Ip.Equals(""))
                {
                    int port = 0;
                    await RunLongTask(async () =>
                    {
                        port = await Helpers.NetlockServerHelper.GetConnectionPortToHostAsync(Ip, this.Port);
                        await Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (port != 0)
                            {
                                // The "%a" placeholder in the message is replaced with Ip, and the
                                // port that answered is appended. That port also overwrites Port
                                // and the port text box.
                                string msg = Strings.MsgServerIsWorking.Replace("%a", Ip) + " " + Strings.LabelPort + ": " + port;
                                App.ShowMessageInForm(msg, false);
                                this.Port = port;
                                portBox.Text = Port.ToString();
                            }
                            else
                            {
                                App.ShowMessageInForm(Strings.MsgServerUnavailable, true);
                            };
                        }));
                    }, false);
                }
                else
                {
                    App.ShowMessageInForm(Strings.MsgEnterServerIp, true);
                }
            }
            catch (Exception ex)
            {
                LicenseManagerLib.Controller.Log.Logger.Error(ex);
                App.ShowMessageInForm(ex.Message, true);
            }
        }

        /// <summary>
        /// The find button is disabled for the whole search and enabled again once RunLongTask
        /// returns, whether the search was found, not found or failed.
        /// </summary>
        private async void BtnFindServer_Click(object sender, RoutedEventArgs e)
        {
            btnFindServer.IsEnabled = false;
            await RunLongTask(async () =>
            {
                FindServerCancellationToken = new CancellationTokenSource();
                try
                {
                    // The token is passed so that BtnCancelFindingServer_Click can stop the
                    // search. Cancellation or errors reach the catch below and are only logged.
                    NetLockServerInfo netLockServerInfo = await Helpers.NetlockServerHelper.GetNetLockServerInfo(FindServerCancellationToken);
                    if (netLockServerInfo != null)
                    {
                        string msg = Strings.MsgFindedServer + " " + netLockServerInfo.HostAddress;
                        App.ShowMessageInForm(msg, false);
                        // Copies the found address and port into the properties and text boxes on
                        // the UI thread. Ip gets the host address, not the host name.
                        await Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Ip = netLockServerInfo.HostAddress;
                            Port = netLockServerInfo.Port;
                            ipBox.Text = Ip;
                            portBox.Text = Port.ToString();
                        }));
                    }
                    else
                    {
                        App.ShowMessageInForm(Strings.MsgServerNotFinded, true);
                    }
                    FindServerCancellationToken.Dispose();
                }
                catch (Exception ex)
                {
                    LicenseManagerLib.Controller.Log.Logger.Error(ex);
                }
            }, false);
            btnFindServer.IsEnabled = true;
        }

        /// <summary>
        /// Cancels only when a search token exists. Cancelling a token that was already disposed
        /// after a finished search throws ObjectDisposedException, which is caught and logged.
        /// </summary>
        private void BtnCancelFindingServer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (FindServerCancellationToken != null)
                {
                    FindServerCancellationToken.Cancel();
                }
            }
            catch (Exception ex)
            {
                LicenseManagerLib.Controller.Log.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Ip must be non-empty and Port non-zero before anything runs. The server info is written
        /// to Settings before preparation, so it is saved even if activation then fails.
        /// </summary>
        private async void ActivateNetlockPtLicense()
        {
            if (License != null && License.LocalLicense != null)
            {
                if (Ip.Equals(""))
                {
                    App.ShowMessageInForm(Strings.MsgEnterServerIp, true);
                    return;
                }
                if (Port == 0)
                {
                    App.ShowMessageInForm(Strings.MsgEnterServerPort, true);
                    return;
                }
                // A host name is stored with an empty address ("", name, port), and an IP address
                // is stored with the two-value constructor.
                Settings.NetLockServerInfo = Helpers.NetlockServerHelper.IsHostName(Ip) ? new NetLockServerInfo("", Ip, Port) : new NetLockServerInfo(Ip, Port);
                License licenseForActivation = License;
                await RunLongTask(() =>
                {
                    if (!PreparedForActivationNetlock)
                    {
                        PreparedForActivationNetlock = App.Instance.PreparingLicenseForActivation(ref licenseForActivation);
                    };
                }, true);
                // If preparation failed, nothing is shown. If SetActiveLicense fails, the user
                // sees the activation error.
                if (PreparedForActivationNetlock)
                {
                    if (App.Instance.SetActiveLicense(licenseForActivation.LocalLicense))
                    {
                        await RunLongTask(() =>
                        {
                            if (licenseForActivation.IsContainer())
                            {
                                licenseForActivation.LocalLicense = (LocalLicense)CAMLMConnector.GetContainerLicenseFromFile(licenseForActivation.LocalLicense.FileName, App.Instance.User);
                            }
                            else
                            {
                                licenseForActivation.LocalLicense = (LocalLicense)CAMLMConnector.GetCAMLicenseFromFile(licenseForActivation.LocalLicense.FileName, App.Instance.User);
                            }
                        }, true);
                        // After the reload, only a LICENSE_AVAILABLE status adds the license and
                        // navigates. Any other status is reported as the server being unavailable.
                        if (licenseForActivation.LocalLicense.LocalStatus == LocalStatus.LICENSE_AVAILABLE)
                        {
                            App.Instance.AddLicense(licenseForActivation);
                            App.Instance.Navigate(App.Instance.LicensesPage);
                        }
                        else
                        {
                            App.ShowMessageInForm(Strings.MsgServerUnavailable, true);
                        }
                    }
                    else
                    {
                        App.ShowMessageInForm(Strings.MsgActivLicError, true);
                    }
                }
            }
            else
            {
                App.ShowMessageInForm(Strings.MsgInvalidFile, true);
            }
        }

        /// <summary>
        /// Shows exactly one activation grid. Collapsed grids take no layout space, while Hidden
        /// preview grids keep theirs.
        /// </summary>
        private void ShowDongleActivationGrid()
        {
            DongleActivationGrid.Visibility = Visibility.Visible;
            SoftActivationGrid.Visibility = Visibility.Collapsed;
            NetLockActivationGrid.Visibility = Visibility.Collapsed;
            SoftwareActivatePreviewGrid.Visibility = Visibility.Hidden;
            DongleActivatePreviewGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the soft activation grid and its preview, and hides the other two.
        /// </summary>
        private void ShowSoftActivationGrid()
        {
            DongleActivationGrid.Visibility = Visibility.Collapsed;
            SoftActivationGrid.Visibility = Visibility.Visible;
            NetLockActivationGrid.Visibility = Visibility.Collapsed;
            SoftwareActivatePreviewGrid.Visibility = Visibility.Visible;
            DongleActivatePreviewGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows only the netlock grid, and both preview grids stay Hidden.
        /// </summary>
        private void ShowNetlockActivationGrid()
        {
            DongleActivationGrid.Visibility = Visibility.Collapsed;
            SoftActivationGrid.Visibility = Visibility.Collapsed;
            NetLockActivationGrid.Visibility = Visibility.Visible;
            SoftwareActivatePreviewGrid.Visibility = Visibility.Hidden;
            DongleActivatePreviewGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows only the software button; the other two are Collapsed.
        /// </summary>
        private void ShowActivateSoftwareBtn()
        {
            BtnActivateSoftware.Visibility = Visibility.Visible;
            BtnActivateDongle.Visibility = Visibility.Collapsed;
            BtnActivateNetlock.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows only the dongle button; the other two are Collapsed.
        /// </summary>
        private void ShowActivateDongleBtn()
        {
            BtnActivateSoftware.Visibility = Visibility.Collapsed;
            BtnActivateDongle.Visibility = Visibility.Visible;
            BtnActivateNetlock.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows only the netlock button; the other two are Collapsed.
        /// </summary>
        private void ShowAcrivateNetLockBtn()
        {
            BtnActivateSoftware.Visibility = Visibility.Collapsed;
            BtnActivateDongle.Visibility = Visibility.Collapsed;
            BtnActivateNetlock.Visibility = Visibility.Visible;
        }

        // методы получения данных для вывода в UI
        public string GetLicenseFileName()
        {
            // Returns "" before the page's first load. When the presenter reports "both" in any
            // casing, the local file name is used, or "License" if there is no local license.
            // Path.GetFileName removes the folder, so "C:\lic\a.stj" becomes "a.stj".
            if (LicensePresenter == null)
            {
                return "";
            }
            string fileName = LicensePresenter.LicenseFileName;
            if (fileName.ToLower().Equals("both"))
            {
                fileName = (LicensePresenter.License.LocalLicense != null) ? LicensePresenter.License.LocalLicense.FileName : "License";
            }
            return Path.GetFileName(fileName);
        }

        public string GetLicenseHeader()
        {
            if (LicensePresenter == null)
            {
                return "";
            }
            // Built as "ReadableId: MainProduct", and empty when there is no presenter.
            return LicensePresenter.ReadableId + ": " + LicensePresenter.MainProduct;
        }
        public string GetLicenseRemaining()
        {
            // A null presenter or null Remaining gives "". Any casing of "unlimited" becomes
            // lowercase "unlimited"; other values pass through unchanged.
            if (LicensePresenter == null || LicensePresenter.Remaining == null)
            {
                return "";
            }
            if (LicensePresenter.Remaining.ToLower().Equals("unlimited"))
            {
                return "unlimited";
            }
            return LicensePresenter.Remaining;
        }
        public string GetLicenseProducts()
        {
            if (LicensePresenter == null)
            {
                return "";
            }
            string res = "";
            // Joins items with ", " and then drops the last two characters. ["A","B"] gives "A, B,
            // " and then "A, B"; an empty list returns "".
            foreach (string item in LicensePresenter.AdditionalProducts)
            {
                res += item + ", ";
            }
            if (res.Equals(""))
            {
                return res;
            }
            res = res.Substring(0, res.Length - 2);
            return res;
        }

        public string GetLicenseProperties()
        {
            if (License == null)
            {
                return "";
            }
            // The maintenance part is present only when remote data exists; otherwise the result
            // ends in "; ". For example: "Type; Dongle; maintenance X".
            string maintenance = (License.RemoteLicense != null) ? "maintenance " + License.RemoteLicense.MaintenanceStatus : "";
            return License.LicenseType.ToString() + "; " + License.ProtectionType.ToString() + "; " + maintenance;
        }

        public string GetLicenseType()
        {
            if (License == null)
            {
                return "";
            }
            // Returns the license type as text, or "" when no license is loaded.
            return License.LicenseType.ToString();
        }

        public string GetLicenseProtectionType()
        {
            if (License == null)
            {
                return "";
            }
            // Returns the protection type as stored, or "" when no license is loaded.
            return License.ProtectionType.ToString();
        }
    }
}
