/*
 * Main window of the license manager. It restores and saves its size and state through Settings
 * and runs the startup sequence in Window_Loaded, which loads local licenses, authorizes the user,
 * reconciles with the server and picks an active license. It also drives the header controls
 * around the FrameMain navigation frame. The awaited startup steps run in a fixed order because
 * later checks rely on licenses being loaded and authorization invalidated first. BtnRunCAM and
 * BtnClose take each other's place, and which one shows depends on App.StartLicenseManagerFirst.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LicenseManagerGUI.Helpers.ViewConverters;
using LicenseManagerGUI.Model.StartEachRunCheckButton;
using LicenseManagerGUI.View;
using LicenseManagerLib.Controller.Log;
using LicenseManagerLib.Model.Common;
using LicenseManagerLib.Model.License;
using LicenseManagerLib.Model.Settings;
using LicenseManagerLib.Model.User;
using LicenseManagerLocalizer.Properties;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace LicenseManagerGUI
{
    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            Logger.Log("Sname.dll exist = " + PublicConstants.SNAME_EXIST, LogMessageLevel.Debug);

            InitializeComponent();

            // Bindings in the window's markup resolve against this model object.
            DataContext = new StartEachRunCheckButton();

            this.Title = Strings.License_Manager;
            // The label shows the assembly file's creation time in day-month-year hours:minutes
            // form rather than an assembly version number.
            var date = File.GetCreationTime(GetType().Assembly.Location).ToString("dd-MM-yy HH:mm") ?? "";
            versionLabel.Text = date;
            Logger.Log($"Started {Title} version: " + date, LicenseManagerLib.Controller.Log.LogMessageLevel.Debug);

            // Runs after InitializeComponent, so stored values replace the sizes set in markup.
            LoadWindowSettings();
        }

        private void LoadWindowSettings()
        {
            App.ExceptError(() =>
            {
                Logger.Log("Load window settings");
                var windowSettings = Settings.WindowSettings;
                Logger.Log("Loaded Width = " + windowSettings.Width);
                Logger.Log("Loaded Height = " + windowSettings.Height);
                Logger.Log("Loaded State = " + windowSettings.State);

                // A stored width is applied only when present and not below
                // WindowSettings.Standart_Width; a smaller or missing value keeps the current
                // width. Height follows the same rule.
                if (windowSettings.Width.HasValue && windowSettings.Width.Value >= WindowSettings.Standart_Width)
                {
                    Width = windowSettings.Width.Value;
                }

                if (windowSettings.Height.HasValue && windowSettings.Height.Value >= WindowSettings.Standart_Height)
                {
                    Height = windowSettings.Height.Value;
                }

                // The state is applied without any check, unlike width and height.
                WindowState = windowSettings.State;
            });
        }

        public void SaveWindowSettings()
        {
            App.ExceptError(() =>
            {
                // Captures the current size and state as one new WindowSettings object, so all
                // three are written together.
                Settings.WindowSettings = new WindowSettings(Width, Height, WindowState);
            });
        }

        public void BlockFrame()
        {
            // Only FrameMain's state is checked, so a repeated call does nothing. The other four
            // controls are switched with it and are assumed to be in the same state; ReleaseFrame
            // mirrors this.
            if (FrameMain.IsEnabled)
            {
                FrameMain.IsEnabled = false;
                BtnBack.IsEnabled = false;
                CheckBoxStartEachRun.IsEnabled = false;
                TbEXportDongleData.IsEnabled = false;
                App.Instance.SignInPage.IsEnabled = false;
            }
        }

        public void ReleaseFrame()
        {
            if (!FrameMain.IsEnabled)
            {
                FrameMain.IsEnabled = true;
                BtnBack.IsEnabled = true;
                CheckBoxStartEachRun.IsEnabled = true;
                TbEXportDongleData.IsEnabled = true;
                App.Instance.SignInPage.IsEnabled = true;
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BtnRunCAMVisibility(App.StartLicenseManagerFirst);
            App.Instance.Navigate(App.Instance.LicensesPage);
            // Clearing first means the collection holds only licenses loaded in this run.
            App.Instance.Licenses.Clear();
            await App.Instance.LoadLocalLicenses();
            await App.Instance.LoadAndAuthorizeUser();

            // PC information is fetched before the deleted-on-server check that follows.
            await App.Instance.GetPcInfoAsync();
            await App.Instance.CheckDeletedOnServer(); //вызывать когда загружены/привязаны лицензии и ДО загрузки с сервера

            Logger.Log("Run InvalidateAuthorization in Window_Loaded - MainWindow");
            App.Instance.LicensesPage.InvalidateAuthorization(false); //вызывать когда загружены/привязаны лицензии и ДО загрузки с сервера //после CheckDeletedOnServer

            // Defers the NETLOCK reactivation to the end, after licenses are invalidated and the
            // subscription is checked, because it first awaits a message box.
            bool needTryReactivateNetlockLic = false;
            if (App.Instance.User.IsAuthorized)
            {
                // For an authorized user, sub-licenses are synced only when the manager started
                // first. Remote licenses are then loaded, and an optimal license is activated only
                // if no activated CAM license exists yet.
                if (App.StartLicenseManagerFirst)
                {
                    await App.Instance.SyncSubLicsAsync(App.Instance.User);
                }

                if (App.StartLicenseManagerFirst && !App.Instance.IsActivatedLicenseForCAMExists())
                {
                    await App.Instance.LoadRemoteLicensesAndActivateOptimal();
                }
                else
                {
                    await App.Instance.LoadRemoteLicenses(true);
                }
            }
            else
            {
                // Without authorization, a license is chosen only when started first and no CAM
                // license is activated. If the active CAM license is NETLOCK-protected, no other
                // license is picked and reactivation is flagged instead; otherwise an optimal
                // local license is activated and a failure is only logged.
                if (App.StartLicenseManagerFirst && !App.Instance.IsActivatedLicenseForCAMExists())
                {
                    var activeLic = App.Instance.GetActiveCamLicense();
                    if (activeLic != null && activeLic.LocalLicense != null && activeLic.LocalLicense.ProtectionType == ProtectionType.NETLOCK)
                    {
                        Logger.Log("NeedTryReactivateNetlockLic: true");
                        needTryReactivateNetlockLic = true;
                    }
                    else
                    {
                        if (!App.Instance.ActivateOptimalLicense())
                        {
                            Logger.Log("ActivateOptimalLicense: false");
                        }
                    }
                }
            }
            App.Instance.LicensesPage.InvalidateLics(App.Instance.Licenses);
            App.Instance.LicensesPage.CheckForInvalidLics(); //после InvalidateLics(InvalidateAuthorization)

            if (App.Instance.User.IsAuthorized)
            {
                // The subscription is checked only after the license list has been invalidated.
                await App.Instance.CheckSubscription();
            }

            if (needTryReactivateNetlockLic)
            {
                // The awaited message appears before the reactivation dialog, so the user sees why
                // it is needed.
                await App.ShowMetroMessageBox(Strings.MsgServerUnavailable, Strings.MsgCheckAndEditServerInfo);
                App.Instance.LicensesPage.ReactivateNetlockLicense(App.Instance.GetActiveCamLicense());
            }
        }

        public void ChangeBtnHelpPosition(double width)
        {
        }

        public void BtnRunCAMVisibility(bool needShow)
        {
            Logger.Log("Called BtnRunCAMVisibility");

            // Hidden rather than Collapsed keeps each button's layout space while the other is
            // shown.
            if (needShow)
            {
                BtnClose.Visibility = Visibility.Hidden;

                BtnRunCAM.Content = DistNameConverter.ConvertReservedName(Strings.BtnRunCAM);
                BtnRunCAM.Visibility = Visibility.Visible;
                // The measured width is only logged; nothing in this method uses it further.
                double realBtnRunCAMWidth = Helpers.ViewElementSizeHelper.GetButtonRealWidth(BtnRunCAM);

                Logger.Log($"Calculated realBtnRunCAMWidth {realBtnRunCAMWidth}");
            }
            else
            {
                BtnClose.Visibility = Visibility.Visible;
                BtnRunCAM.Visibility = Visibility.Hidden;
            }
        }

        public void EnableBtnRunCAM()
        {
            // The early return means focus and colors are applied only when the button changes
            // from disabled to enabled.
            if (BtnRunCAM.IsEnabled) return;

            BtnRunCAM.Focus();
            BtnRunCAM.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 133, 125));
            BtnRunCAM.Foreground = new BrushConverter().ConvertFrom("#f2f2f2") as SolidColorBrush;
            BtnRunCAM.IsEnabled = true;
        }

        public void DisableBtnRunCAM()
        {
            if (!BtnRunCAM.IsEnabled) return;

            BtnRunCAM.IsEnabled = false;
            // Only the background changes; the foreground set by EnableBtnRunCAM is left as it
            // was.
            BtnRunCAM.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(213, 213, 213));
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Any exception from DragMove is logged here instead of escaping the mouse
                // handler.
                if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                    DragMove();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void BtnRunDornezoCAM_Click(object sender, RoutedEventArgs e)
        {
            // BeginInvoke queues the shutdown after this click handler returns; the application
            // ends with exit code 1.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Logger.Log("Close LicMan, code=1");
                Application.Current.Shutdown(1);
            }));
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A source that is not a Button, or one without a context menu, throws; the catch
                // below marks the event handled instead.
                var source = (Button)e.OriginalSource;
                if (source != null)
                {
                    // Passing the button's DataContext lets the menu items bind to the same item
                    // as the button.
                    source.ContextMenu.DataContext = source.DataContext;
                    source.ContextMenu.IsOpen = true;
                }
            }
            catch (Exception)
            {
                e.Handled = true;
            }
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // With no history the click does nothing; otherwise any shown message is hidden before
            // going back.
            if (FrameMain.NavigationService.CanGoBack)
            {
                App.HideMessage();
                FrameMain.NavigationService.GoBack();
            }
        }

        private void LinkHome_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.Navigate(App.Instance.LicensesPage);
        }

        private void LinkHelp_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.Navigate(App.Instance.HelpPage);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing here goes through CheckIfChangedCamLicense with true, not a direct shutdown
            // like the run button.
            App.Instance.CheckIfChangedCamLicense(true);
        }

        private void FrameMain_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (e.Content is Page page)
            {
                // The licenses page hides the back button and shows the start-each-run checkbox;
                // every other page does the reverse.
                if (page.GetType() == typeof(Licenses))
                {
                    BtnBack.Visibility = Visibility.Hidden;
                    CheckBoxStartEachRun.Visibility = Visibility.Visible;
                }
                else
                {
                    BtnBack.Visibility = Visibility.Visible;
                    CheckBoxStartEachRun.Visibility = Visibility.Hidden;
                }

                // Runs after every navigation, so the back button is enabled only when history
                // exists, even on pages where it is visible.
                BtnBack.IsEnabled = FrameMain.NavigationService.CanGoBack;
            }
        }
    }
}
