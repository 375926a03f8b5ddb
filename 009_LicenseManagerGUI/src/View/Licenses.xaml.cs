/*
 * Code-behind for the WPF page that lists licenses and license containers, with sign-in,
 * dongle-user and per-license actions. Presenters built by InvalidateLics go into Lics. Each
 * DoFilter run narrows them through the CustomFilter and the search text into FilteredLics. It
 * then rebuilds the five ObservableCollections that back the trees on the dispatcher.
 * InvalidateAuthorization switches the header between the signed-in, signed-out and
 * dongle-combobox states and recomputes the right margins of the header controls. Action handlers
 * lock a presenter, call into App.Instance, and then refresh the subscription text or the whole
 * list.
 */
using LicenseManagerGUI.Helpers;
using LicenseManagerGUI.Helpers.ViewConverters;
using LicenseManagerGUI.Model.Filter;
using LicenseManagerGUI.Model.Presenters;
using LicenseManagerLib.Controller.ApiConnector.Client_v2;
using LicenseManagerLib.Controller.Log;
using Log = LicenseManagerLib.Controller.Log;
using LicenseManagerLib.Controller.NativeConnector;
using LicenseManagerLib.Model.Common;
using LicenseManagerLib.Model.Dongle;
using LicenseManagerLib.Model.License;
using License = LicenseManagerLib.Model.License.License;
using LicenseManagerLib.Model.User;
using LicenseManagerLocalizer.Properties;
using Microsoft.Win32;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TextCopy;
using LicenseManagerGUI.Model.Filter;

namespace LicenseManagerGUI.View;

public partial class Licenses : Page
{
    /// <summary>
    /// Bound text for the subscription block: the value from GetSubRemainingDays, passed through
    /// RemainingConverter and wrapped in square brackets.
    /// </summary>
    public string SubRemaining
    {
        get
        {
            return "[ " + RemainingConverter.ConvertRemaining(this.GetSubRemainingDays()) + " ]";
        }
        set
        {
        }
    }
    /// <summary>
    /// True once at least one dongle is connected; a null ConnectedDongles list counts as none.
    /// </summary>
    public bool NeedShowCollectDongleData { get => App.Instance.ConnectedDongles != null && App.Instance.ConnectedDongles.Count > 0; }
    /// <summary>
    /// The most recent background search started by TextBoxSearch_TextChanged; it is used to tell
    /// whether a search is still running.
    /// </summary>
    private Task SearchTask { get; set; }
    /// <summary>
    /// One token source is created with the page, and every search task started by
    /// TextBoxSearch_TextChanged shares it.
    /// </summary>
    private readonly CancellationTokenSource CancellationToken = new CancellationTokenSource();
    /// <summary>
    /// Все лицензии и контейнеры
    /// </summary>
    private List<LicensePresenter> Lics { get; } = new List<LicensePresenter>();
    /// <summary>
    /// Отображаемые лицензии и контейнеры
    /// </summary>
    private List<LicensePresenter> FilteredLics { get; } = new List<LicensePresenter>();
    /// <summary>
    /// The five collections are the ItemsSource of the CAM, machine, postprocessor, operation and
    /// other trees; only DoFilter and BtnDeleteLicense_Click change them.
    /// </summary>
    public ObservableCollection<LicensePresenter> CAMLics { get; } = new ObservableCollection<LicensePresenter>();
    public ObservableCollection<LicensePresenter> MachineLics { get; } = new ObservableCollection<LicensePresenter>();
    public ObservableCollection<LicensePresenter> PostsLics { get; } = new ObservableCollection<LicensePresenter>();
    public ObservableCollection<LicensePresenter> OperationsLics { get; } = new ObservableCollection<LicensePresenter>();
    public ObservableCollection<LicensePresenter> OthersLics { get; } = new ObservableCollection<LicensePresenter>();
    /// <summary>
    /// Built in the constructor with DoFilter as its callback, so a change to the filter re-runs
    /// the filtering through that method.
    /// </summary>
    private readonly CustomFilter Filter;
    /// <summary>
    /// Activation jobs from BtnActivateLicense_Click are queued through this pool, which is built
    /// with an argument of 2; each click awaits its own job.
    /// </summary>
    private readonly TaskPool ActivateLicensesTaskPool = new TaskPool(2);

    /// <summary>
    /// Конструктор
    /// </summary>
    public Licenses()
    {
        this.InitializeComponent();
        // The page and each tree bind to the page itself, so they resolve the public collections
        // and properties declared here; the search box binds to the filter instead.
        this.DataContext = this;
        TreeLics.DataContext = this;
        TreeMachines.DataContext = this;
        TreePosts.DataContext = this;
        TreeOperations.DataContext = this;
        TreeOthers.DataContext = this;
        TextBlockSub.DataContext = this;
        this.Filter = new CustomFilter(this.DoFilter);
        TextBoxSearch.DataContext = this.Filter;
        // The buy-license menu item is visible only when the distribution supports subscriptions.
        ItemBuyLicense.Visibility = PublicConstants.IsDistSupportSubscription ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Обновление списка лицензий
    /// </summary>
    public void InvalidateLics(List<LicenseManagerLib.Model.License.License> val)
    {
        // Replaces, rather than merges, the full presenter list. If any step throws, the exception
        // is only logged, Lics may be left partly filled, and DoFilter does not run.
        try
        {
            this.Lics.Clear();
            val.ForEach(cur =>
            {
                this.Lics.Add(new LicensePresenter(cur));
            });
            this.DoFilter();
        }
        catch (Exception ex)
        {
            LicenseManagerLib.Controller.Log.Logger.Error(ex);
        }
    }
    /// <summary>
    /// Returns the first non-container presenter in Lics that reports IsActive, or null when there
    /// is none; containers are skipped even when active.
    /// </summary>
    private LicensePresenter GetActiveCamLicensePresenter()
    {
        foreach (LicensePresenter item in this.Lics)
        {
            if (!item.License.IsContainer() && item.IsActive)
                return item;
        }
        return null;
    }
    private void HyperLinkSub_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        App.ExceptError(() =>
        {
            // The subscription id comes from the app and is passed straight to the link opener;
            // errors are routed through App.ExceptError.
            int subscriptionId = App.Instance.FindSubscriptionId();
            App.Instance.OpenSubscriptionLink(subscriptionId);
        });
    }

    /// <summary>
    /// The remaining-time text comes from the active CAM license when there is one. Otherwise it
    /// comes from the first CAM-category presenter in FilteredLics, which yields "Expired" if that
    /// license has expired. With neither, the result is "Expired". Only the fallback looks at the
    /// filtered list, so it depends on the current filter and search.
    /// </summary>
    public string GetSubRemainingDays()
    {
        LicensePresenter activeLic = GetActiveCamLicensePresenter();
        if (activeLic != null)
            return activeLic.Remaining;
        foreach (LicensePresenter lic in this.FilteredLics)
        {
            if (lic.Category.Equals(LicensePresenter.CAM_CATEGORY))
            {
                if (lic.License.IsExpired)
                {
                    return "Expired";
                }
                return lic.Remaining;
            }
        }
        return "Expired";
    }
    /// <summary>
    /// A null list is ignored. With two or more users the sign-in link and user button are hidden
    /// and the combobox shows the users with the first one selected; with zero or one user the
    /// combobox is hidden. The work is marshalled synchronously onto the UI thread.
    /// </summary>
    public void SetDongleUsersToComboBox(List<PersonDTO> users)
    {
        if (users == null) { return; }
        Dispatcher.Invoke(() =>
        {
            if (users.Count > 1)
            {
                BtnUserName.Visibility = Visibility.Hidden;
                TextBlockSignIn.Visibility = Visibility.Hidden;
                ComboboxDonglePersonsDTO.Visibility = Visibility.Visible;
                ComboboxDonglePersonsDTO.ItemsSource = users;
                ComboboxDonglePersonsDTO.SelectedIndex = 0;
            }
            else
            {
                ComboboxDonglePersonsDTO.Visibility = Visibility.Hidden;
            }
        });
    }

    /// <summary>
    /// Queued on the dispatcher, so it can be called from any thread. A selection is made only when
    /// a non-empty string is passed.
    /// </summary>
    public void ShowDonglesCombobox(string selectedUser = "")
    {
        this.Dispatcher.BeginInvoke(() =>
        {
            this.ComboboxDonglePersonsDTO.Visibility = Visibility.Visible;
            this.TextBlockSignIn.Visibility = Visibility.Hidden;
            if(selectedUser != null && selectedUser.Length > 0)
            {
                this.ComboboxDonglePersonsDTO.SelectedItem = selectedUser;
            }
        });
    }
    /// <summary>
    /// Setting DataContext to null and back to the page makes the block's bindings, such as
    /// SubRemaining, read their values again.
    /// </summary>
    public void InvalidateSubTextBlock()
    {
        this.TextBlockSub.DataContext = null;
        this.TextBlockSub.DataContext = this;
    }
    public void HideDonglesCombobox()
    {
        ComboboxDonglePersonsDTO.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Changing the dongle user first re-lays out the header. The queued work then signs out any
    /// current user before signing in the selected person's login. That sign-in happens only while
    /// at least one dongle is connected and an item is selected.
    /// </summary>
    private void ComboboxDonglePersonsDTO_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        Log.Logger.Log("Run InvalidateAuthorization in ComboboxDonglePersonsDTO_SelectionChanged - Licenses");
        InvalidateAuthorization();
        Dispatcher.BeginInvoke(new Action(async () =>
        {
            if (App.Instance.User.IsAuthorized)
                await App.Instance.SignOut();
            if (App.Instance.ConnectedDongles.Count > 0 && ComboboxDonglePersonsDTO.SelectedItem != null)
            {
                PersonDTO person = ComboboxDonglePersonsDTO.SelectedItem as PersonDTO;
                App.Instance.SignInPage.PrepareDongleUserAndSignIn(person.Login, true, true);
            }
        }));
    }
    /// <summary>
    /// Lays out the header from right to left. rightPadding accumulates the width taken by controls
    /// to the right of the search box and ends up as its right margin.
    /// </summary>
    public void InvalidateAuthorization(bool showSub = false)
    {
        Log.Logger.Log("[InvalidateAuthorization] Start");
        double rightPadding = 0;
        Log.Logger.ExtendedLog("rightPadding=" + rightPadding);

        // Uses the non-short-circuit &, so both operands are evaluated. The subscription block is
        // shown only for an authorized user when showSub is true, and its width plus 10 is
        // reserved.
        if (App.Instance.User.IsAuthorized & showSub)
        {
            Log.Logger.Log("showSub=" + showSub);
            InvalidateSubTextBlock();
            TextBlockSub.Visibility = Visibility.Visible;
            rightPadding += ViewElementSizeHelper.GetTextBlockRealWidth(TextBlockSub) + 10;
            Log.Logger.ExtendedLog("TextBlockSub rightPadding=" + rightPadding);
        }

        // Both dongle branches do the same thing, so whenever IsDongle holds the combobox layout
        // is used whether or not the user is authorized.
        if (App.Instance.User.IsAuthorized && IsDongle())
        {
            rightPadding = ResizeDongleCombobox(rightPadding);
        }
        else if (!App.Instance.User.IsAuthorized && IsDongle())
        {
            rightPadding = ResizeDongleCombobox(rightPadding);
        }
        else if (App.Instance.User.IsAuthorized)
        {
            Log.Logger.Log("User Authorized = true");
            ComboboxDonglePersonsDTO.Visibility = Visibility.Hidden;
            TextBlockSignIn.Visibility = Visibility.Hidden;
            BtnUserName.Visibility = Visibility.Visible;
            // The button shows the email when the name is null or at most one character long, and
            // the name otherwise.
            if (App.Instance.User.Name == null)
            {
                BtnUserName.Content = App.Instance.User.Email;

            }
            else
            {
                BtnUserName.Content = App.Instance.User.Name.Length > 1 ?
                    App.Instance.User.Name : App.Instance.User.Email;
            }

            // The right margin absorbs rightPadding only when it is currently 0; a non-zero margin
            // is kept. When the subscription block is showing, the margin is replaced by that
            // block's width plus its horizontal padding.
            double newUserNameMarginRight = BtnUserName.Margin.Right == 0 ? BtnUserName.Margin.Right + rightPadding : BtnUserName.Margin.Right;
            if (showSub && TextBlockSub.Visibility == Visibility.Visible)
            {
                newUserNameMarginRight = ViewElementSizeHelper.GetTextBlockRealWidth(TextBlockSub) + TextBlockSub.Padding.Left + TextBlockSub.Padding.Right;
            }
            BtnUserName.Margin =
            new Thickness(BtnUserName.Margin.Left,
            BtnUserName.Margin.Top,
            newUserNameMarginRight,
            BtnUserName.Margin.Bottom);

            // Example: a user button 80 wide with padding 5 and 5 gives 90, so the refresh
            // button's right margin is 90 + 14 = 104 without the subscription block. With an add
            // button 30 wide, the add button's margin is 104 + 30 + 3 = 137.
            double labelWidthTextBl = ViewElementSizeHelper.GetButtonRealWidth(BtnUserName) + BtnUserName.Padding.Left + BtnUserName.Padding.Right;
            Log.Logger.ExtendedLog("BtnUserNameRightPadding=" + labelWidthTextBl);
            double perPad = 14;
            double refreshBtnMarginRight = labelWidthTextBl + perPad;
            if (showSub && TextBlockSub.Visibility == Visibility.Visible)
            {
                refreshBtnMarginRight += ViewElementSizeHelper.GetTextBlockRealWidth(TextBlockSub) + TextBlockSub.Padding.Left + TextBlockSub.Padding.Right;
            }
            Log.Logger.ExtendedLog("refreshBtnMarginRight=" + refreshBtnMarginRight);
            ButtonLicsRefresh.Margin =
                    new Thickness(ButtonLicsRefresh.Margin.Left,
                        ButtonLicsRefresh.Margin.Top,
                        refreshBtnMarginRight,
                        ButtonLicsRefresh.Margin.Bottom);
            double licAddBtnMarginRight = ButtonLicsRefresh.Margin.Right + ButtonLicAdd.Width + 3;
            Log.Logger.ExtendedLog("licAddBtnMarginRight=" + licAddBtnMarginRight);
            ButtonLicAdd.Margin =
                new Thickness(ButtonLicAdd.Margin.Left,
                    ButtonLicAdd.Margin.Top,
                    licAddBtnMarginRight,
                    ButtonLicAdd.Margin.Bottom);

            // Continuing the example with no subscription and a refresh button 30 wide, the search
            // box's right margin becomes 0 + 90 + 30 + 30 + 28 = 178.
            rightPadding += labelWidthTextBl + ButtonLicAdd.Width + ButtonLicsRefresh.Width + 28;

            Log.Logger.ExtendedLog("TextBoxSearch rightPadding=" + rightPadding);
            TextBoxSearch.Margin =
                new Thickness(TextBoxSearch.Margin.Left,
                    TextBoxSearch.Margin.Top,
                    rightPadding,
                    TextBoxSearch.Margin.Bottom);
        }
        else
        {
            Log.Logger.Log("User Authorized = false");
            TextBlockSub.Visibility = Visibility.Hidden;

            BtnUserName.Visibility = Visibility.Collapsed;
            TextBlockSignIn.Visibility = Visibility.Visible;
            // The sign-in link is enabled and coloured dark blue only when online sync is
            // available; otherwise it is disabled and grey.
            if (App.Instance.IsOnlineSync())
            {
                this.TextBlockSignIn.IsEnabled = true;
                SolidColorBrush br = Application.Current.Resources["BaseColor.DarkBlue"] as SolidColorBrush;
                this.HyperLinkSignIn.Foreground = br;
            }
            else
            {
                this.TextBlockSignIn.IsEnabled = false;
                SolidColorBrush br = Application.Current.Resources["BaseColor.Gray_v2"] as SolidColorBrush;
                this.HyperLinkSignIn.Foreground = br;
            }
            Log.Logger.ExtendedLog("TextBlockSignIn.ActualWidth=" + TextBlockSignIn.ActualWidth);
            // Before the first layout pass ActualWidth is still 0. Invoking at ContextIdle
            // priority runs the measurement after pending layout work. Invoke is synchronous, so
            // rightPadding is updated before it is used below.
            if (TextBlockSignIn.ActualWidth == 0)
            {
                Log.Logger.ExtendedLog("Try get TextBlockSignIn.ActualWidth from Dispatcher");
                Dispatcher.Invoke(() =>
                {
                    Log.Logger.ExtendedLog("TextBlockSignIn.ActualWidth=" + TextBlockSignIn.ActualWidth);
                    rightPadding += TextBlockSignIn.ActualWidth + ButtonLicAdd.Width + ButtonLicsRefresh.Width + TextBlockSignIn.Padding.Left;
                }, DispatcherPriority.ContextIdle);
            }
            else
            {
                rightPadding += TextBlockSignIn.ActualWidth + ButtonLicAdd.Width + ButtonLicsRefresh.Width + TextBlockSignIn.Padding.Left;
            }

            Log.Logger.ExtendedLog("TextBoxSearch rightPadding=" + rightPadding);

            // In the signed-out state the combobox and user-button right margins return to 0, and
            // the user button's text is cleared.
            this.ComboboxDonglePersonsDTO.Margin = new Thickness(ComboboxDonglePersonsDTO.Margin.Left,
                                                            ComboboxDonglePersonsDTO.Margin.Top,
                                                            0,
                                                            ComboboxDonglePersonsDTO.Margin.Bottom);
            TextBoxSearch.Margin =
                new Thickness(TextBoxSearch.Margin.Left,
                    TextBoxSearch.Margin.Top,
                    rightPadding,
                    TextBoxSearch.Margin.Bottom);

            // The refresh button sits just left of the sign-in link, so its right margin equals
            // the link's measured width.
            double refreshBtnMarginRight = TextBlockSignIn.ActualWidth;
            Log.Logger.ExtendedLog("refreshBtnMarginRight=" + refreshBtnMarginRight);
            ButtonLicsRefresh.Margin =
                    new Thickness(ButtonLicsRefresh.Margin.Left,
                        ButtonLicsRefresh.Margin.Top,
                        refreshBtnMarginRight,
                        ButtonLicsRefresh.Margin.Bottom);
            double licAddBtnMarginRight = ButtonLicsRefresh.Margin.Right + ButtonLicAdd.Width + 3;
            Log.Logger.ExtendedLog("licAddBtnMarginRight=" + licAddBtnMarginRight);
            ButtonLicAdd.Margin =
                new Thickness(ButtonLicAdd.Margin.Left,
                    ButtonLicAdd.Margin.Top,
                    licAddBtnMarginRight,
                    ButtonLicAdd.Margin.Bottom);

            this.BtnUserName.Margin =
                new Thickness(BtnUserName.Margin.Left,
                    BtnUserName.Margin.Top,
                    0,
                    BtnUserName.Margin.Bottom);
            BtnUserName.Content = "";
        }
        //1.0.8. В меню настроек убираем "Выйти"
        ItemSettings.Visibility = App.Instance.User.IsAuthorized ? Visibility.Visible : Visibility.Collapsed;
        // Both the settings item and the sign-out item are shown only for an authorized user.
        ItemSignOut.Visibility = App.Instance.User.IsAuthorized ? Visibility.Visible : Visibility.Collapsed;

        Log.Logger.Log("[InvalidateAuthorization] Changed TextBoxSearch Margin to " + TextBoxSearch.Margin.Left + ";" + TextBoxSearch.Margin.Top + ";" + TextBoxSearch.Margin.Right + ";" + TextBoxSearch.Margin.Bottom);
        Log.Logger.Log("[InvalidateAuthorization] End");
    }
    /// <summary>
    /// Places the combobox at the current rightPadding and hides the sign-in link. It then
    /// positions the refresh and add buttons from the combobox width. It returns rightPadding grown
    /// by the combobox, both buttons and 48, which is also applied to the search box. Example:
    /// combobox 120, buttons 30 each, incoming 0 gives 0 + 120 + 30 + 30 + 48 = 228.
    /// </summary>
    private double ResizeDongleCombobox(double rightPadding)
    {
        Log.Logger.Log("DongleLogins > 1");
        ComboboxDonglePersonsDTO.Margin = new Thickness(ComboboxDonglePersonsDTO.Margin.Left,
                                                        ComboboxDonglePersonsDTO.Margin.Top,
                                                        rightPadding,
                                                        ComboboxDonglePersonsDTO.Margin.Bottom);
        TextBlockSignIn.Visibility = Visibility.Hidden;

        double labelWidthCombobox = ViewElementSizeHelper.GetComboboxReadWidth(ComboboxDonglePersonsDTO) + ComboboxDonglePersonsDTO.Padding.Left + ComboboxDonglePersonsDTO.Padding.Right;

        double refreshBtnMarginRight =
                    labelWidthCombobox + 33;
        ButtonLicsRefresh.Margin =
                new Thickness(ButtonLicsRefresh.Margin.Left,
                    ButtonLicsRefresh.Margin.Top,
                    refreshBtnMarginRight,
                    ButtonLicsRefresh.Margin.Bottom);

        double licAddBtnMarginRight = ButtonLicsRefresh.Margin.Right + ButtonLicAdd.Width + 4;
        ButtonLicAdd.Margin =
            new Thickness(ButtonLicAdd.Margin.Left,
                ButtonLicAdd.Margin.Top,
                licAddBtnMarginRight,
                ButtonLicAdd.Margin.Bottom);

        rightPadding += labelWidthCombobox + ButtonLicAdd.Width + ButtonLicsRefresh.Width + 48;

        Log.Logger.Log("TextBoxSearch rightPadding=" + rightPadding);
        TextBoxSearch.Margin =
            new Thickness(TextBoxSearch.Margin.Left,
                TextBoxSearch.Margin.Top,
                rightPadding,
                TextBoxSearch.Margin.Bottom);

        return rightPadding;
    }

    /// <summary>
    /// The dongle layout applies only while the combobox is visible and lists more than one person,
    /// matching the condition SetDongleUsersToComboBox uses to show it.
    /// </summary>
    private bool IsDongle()
    {
        return ComboboxDonglePersonsDTO.Visibility == Visibility.Visible
        && ComboboxDonglePersonsDTO.HasItems
        && ComboboxDonglePersonsDTO.Items.Count > 1;
    }

    private async void HyperLinkSignIn_Click(object sender, RoutedEventArgs e)
    {
        await this.SignInHandleAsync();
    }

    /// <summary>
    /// Runs browser authorization with a new, never-cancelled token source; IsRememberMe is set to
    /// true before the call. On success it re-lays out the header, saves the user if still
    /// remembered, and syncs subscription licenses. It then loads remote licenses. On a first start
    /// with no activated CAM license it instead asks the app to activate an optimal one. Finally it
    /// rebuilds this page's list and sends the quiz answers.
    /// </summary>
    private async Task SignInHandleAsync()
    {
        Logger.Log(this.PopupSignIn.IsOpen.ToString());
        App.HideMessage();
        CancellationTokenSource token = new CancellationTokenSource();

        App.Instance.User.IsRememberMe = true;
        await App.Instance.GetAuthorizeViaBrowser(token);

        if (App.Instance.User.IsAuthorized)
        {
            Log.Logger.Log("Run InvalidateAuthorization in DornezoIdSignIn");
            App.Instance.LicensesPage.InvalidateAuthorization();
            if (App.Instance.User.IsRememberMe)
            {
                await App.Instance.SaveUser();
            }

            await App.Instance.SyncSubLicsAsync(App.Instance.User);
            if (App.StartLicenseManagerFirst && !App.Instance.IsActivatedLicenseForCAMExists())
            {
                await App.Instance.LoadRemoteLicensesAndActivateOptimal();
            }
            else
            {
                await App.Instance.LoadRemoteLicenses(true);
            }
            this.InvalidateLics(App.Instance.Licenses);
            CheckForInvalidLics();
            if (PublicConstants.IsDistSupportSubscription)
            {
                InvalidateSubTextBlock();
            }
            App.Instance.Personalizer.SendQuizAnswers(App.Instance.User, LicenseManagerLib.Model.Quiz.QuizID.ProductInactive);
        }
    }

    /// <summary>
    /// Opens the button's own context menu with the button's DataContext, so menu-item bindings see
    /// the same object; any exception only marks the event handled.
    /// </summary>
    private void BtnProfileContextMenu_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            Button button = (Button)e.OriginalSource;
            if (button != null)
            {
                System.Windows.Controls.ContextMenu cm = (System.Windows.Controls.ContextMenu)button.ContextMenu;
                cm.DataContext = button.DataContext;
                button.ContextMenu.IsOpen = true;
            }
        }
        catch (Exception ex)
        {
            e.Handled = true;
        }
    }
    private void ItemSettings_Click(object sender, RoutedEventArgs e)
    {
        if (App.Instance.User.IsAuthorized)
        {
            // Navigation to user settings happens only for an authorized user.
            App.Instance.Navigate(App.Instance.UserSettingsPage);
        }
    }
    private async void ItemSignOut_Click(object sender, RoutedEventArgs e)
    {
        // Signs out first, then hides the dongle user combobox.
        await App.Instance.SignOut();
        this.HideDonglesCombobox();
    }

    private void ItemCreateDonglesClientInfoZip_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        App.ExceptError(async () =>
        {
            // A fresh, randomly named folder under the system temp path collects one data file per
            // dongle. The folder is deleted at the end whether or not the archive was saved.
            var tempFolder = Path.GetTempPath() + Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
            if (!Directory.Exists(tempFolder))
                Directory.CreateDirectory(tempFolder);
            int validCount = 0;
            // Dongle data is written on a long-running task; validCount counts only dongles for
            // which DongleDataSaver.Save reported success.
            await App.RunLongTask(() =>
            {
                    foreach (var d in App.Instance.ConnectedDongles)
                    {
                    if (DongleDataSaver.Save(d, tempFolder))
                        validCount ++;
                    }
            });
            // The save dialog appears only when at least one dongle was saved, with a default name
            // such as "3 dongles info".
            if (validCount > 0)
            {
                SaveFileDialog sfd = new SaveFileDialog()
                {
                    FileName = validCount.ToString() + " dongles info",
                    Filter = "Dongles info archive (*.zip)|*.zip",
                    RestoreDirectory = true
                };
                if (sfd.ShowDialog().Value)
                {
                    Ionic.Zip.ZipFile zf = new Ionic.Zip.ZipFile();
                    // Every file in the temp folder is added at the archive root, since the
                    // directory path in the archive is empty.
                    zf.AddFiles(Directory.GetFiles(tempFolder), false, "");
                    zf.Save(sfd.FileName);
                }
            }
            if (Directory.Exists(tempFolder))
                Directory.Delete(tempFolder, true);
        });
    }
    /// <summary>
    /// If the current filter hides every CAM-category license, all filters are selected so CAM
    /// licenses show again. The list is re-filtered in either case, with empty search text.
    /// </summary>
    public void CheckForInvalidLics()
    {
        List<LicensePresenter> camLics = FilteredLics.FindAll(lic => lic.Category.Equals(LicensePresenter.CAM_CATEGORY));
        if (camLics != null && camLics.Count == 0)
        {
            this.Filter.SelectAllFilters();
        }
        this.DoFilter();
    }

    /// <summary>
    /// Filtering runs on the calling thread, but the bound collections are rebuilt through
    /// BeginInvoke on the UI thread. CAM-category presenters go to the CAM tree. Containers are
    /// routed by a case-insensitive match on ContainerType: "postprocessor", "schema", "operation",
    /// and any other value to the others tree. A presenter of any other category appears in no
    /// tree.
    /// </summary>
    private void DoFilter(string searchText = "")
    {
        this.FillFilteredLicenses(searchText);
        List<LicensePresenter> camLics = FilteredLics.FindAll(lic => lic.Category.Equals(LicensePresenter.CAM_CATEGORY));
        List<LicensePresenter> containerLics = FilteredLics.FindAll(lic => lic.Category.Equals(LicensePresenter.CONTAINER_CATEGORY));
        
        this.Dispatcher.BeginInvoke(() =>
        {
            this.CAMLics.Clear();
            this.MachineLics.Clear();
            this.PostsLics.Clear();
            this.OperationsLics.Clear();
            this.OthersLics.Clear();
            foreach (LicensePresenter item in camLics)
            {
                this.CAMLics.Add(item);
            }
            foreach (LicensePresenter item in containerLics)
            {
                if (item.ContainerType.ToLower().Equals("postprocessor"))
                {
                    this.PostsLics.Add(item);
                } else if (item.ContainerType.ToLower().Equals("schema"))
                {
                    this.MachineLics.Add(item);
                } else if (item.ContainerType.ToLower().Equals("operation"))
                {
                    this.OperationsLics.Add(item);
                }
                else
                {
                    this.OthersLics.Add(item);
                }
            }
            // ItemsSource is reassigned to the same collection each time.
            this.TreeLics.ItemsSource = this.CAMLics;
            this.TreeMachines.ItemsSource = this.MachineLics;
            this.TreePosts.ItemsSource = this.PostsLics;
            this.TreeOperations.ItemsSource = this.OperationsLics;
            this.TreeOthers.ItemsSource = this.OthersLics;
        });
    }

    /// <summary>
    /// Rebuilds FilteredLics from Lics, keeping presenters the filter accepts. With non-empty
    /// search text, a presenter must also contain the lowercased text in at least one field:
    /// additional or main product, category, id, protection type, license type, status, container
    /// type or container comment.
    /// </summary>
    private void FillFilteredLicenses(string searchText)
    {
        this.FilteredLics.Clear();
        foreach (LicensePresenter pres in this.Lics)
        {
            if (this.Filter.NeedShowLic(pres))
            {
                if (searchText != null && searchText.Length > 0)
                {
                    searchText = searchText.ToLower();
                    if ((pres.AdditionalProducts.Exists(pr => pr.ToLower().Contains(searchText)))
                        || (pres.MainProduct.ToLower().Contains(searchText))
                        || (pres.Category.ToLower().Contains(searchText))
                        || (pres.License.Id.ToString().ToLower().Contains(searchText))
                        || (pres.License.ProtectionType.ToLower().Contains(searchText))
                        || (pres.License.LicenseType.ToLower().Contains(searchText))
                        || (pres.Status.ToString().ToLower().Contains(searchText))
                        || (pres.ContainerType.ToLower().Contains(searchText))
                        || (pres.ContainerComment.ToLower().Contains(searchText))
                        )
                    {
                        this.FilteredLics.Add(pres);
                    }
                }
                else
                {
                    this.FilteredLics.Add(pres);
                }
            }
        }

        App.ExceptError(() =>
        {
            // Orders non-containers before containers, then entries with a status before those
            // with an empty status; remaining ties fall to a descending id. Example: two
            // non-container licenses with statuses and ids 5 and 9 sort as 9 then 5. The sort runs
            // inside App.ExceptError.
            this.FilteredLics.Sort((x, y) =>
            {
                if (x.License.IsContainer() && !y.License.IsContainer()) { return 1; }
                if (y.License.IsContainer() && !x.License.IsContainer()) { return -1; }
                if (x.Status.Length == 0 && y.Status.Length == 0) return 0;
                if (x.Status.Length == 0) return 1;
                if (y.Status.Length == 0) return -1;
                x.Status.Trim().ToLower().Equals(y.Status.Trim().ToLower());
                return y.License.Id.CompareTo(x.License.Id);
            });
        });

    }

    private void BtnShowFilter_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            Button button = (Button)e.OriginalSource;
            if (button != null)
            {
                Filter.Refresh();
                System.Windows.Controls.ContextMenu cm = (System.Windows.Controls.ContextMenu)button.ContextMenu;
                cm.DataContext = button.DataContext;
                button.ContextMenu.IsOpen = true;
            }
        }
        catch (Exception ex)
        {
            e.Handled = true;
        }
    }
    /// <summary>
    /// The 300 ms pause runs on a worker thread so the UI stays responsive. The text is read after
    /// the pause, so keystrokes made during it are included. A still-running earlier search causes
    /// the shared token source to be cancelled before a new search task starts.
    /// </summary>
    private async void TextBoxSearch_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            await Task.Run(() =>
            {
                Thread.Sleep(300);
            });
            string searchText = TextBoxSearch.Text.ToLower();
            if (SearchTask != null && !SearchTask.IsCompleted)
            {
                this.CancellationToken?.Cancel();
            }

            SearchTask = Task.Run(() =>
            {
                Task.Delay(500);
                this.DoFilter(searchText);
            }, this.CancellationToken.Token);
            // The handler waits on the new task only if it had not yet started; exceptions from
            // the wait or the search are logged.
            if (SearchTask.Status == TaskStatus.WaitingToRun)
            {
                SearchTask.Wait(this.CancellationToken.Token);
            }
        }
        catch (Exception exc)
        {
            Logger.Error(exc);
        }
    }

    /// <summary>
    /// Does nothing unless the license has a local part protected by NETLOCK. Otherwise it hands
    /// the license to the activation page flagged for a NETLOCK reactivation, shows the
    /// server-change notice and navigates there.
    /// </summary>
    public void ReactivateNetlockLicense(License lic)
    {
        if (lic == null || lic.LocalLicense == null || lic.LocalLicense.ProtectionType != ProtectionType.NETLOCK)
            return;

        App.Instance.ActivateLicensePage.License = lic;
        
        App.Instance.ActivateLicensePage.PreparedForActivationNetlock = true;

        App.Instance.ActivateLicensePage.ShowNeedChangeServerInfo();

        App.Instance.Navigate(App.Instance.ActivateLicensePage);
    }

    /// <summary>
    /// The presenter is locked before activation and unlocked after it. The previously active CAM
    /// presenter is captured before the job runs, so it can be refreshed once another license
    /// becomes active.
    /// </summary>
    private async void BtnActivateLicense_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            Button button = (Button)sender;
            object dataContext = button.DataContext;
            LicensePresenter selected = dataContext as LicensePresenter;
            if (selected != null)
            {
                LicensePresenter currentActiveLic = GetActiveCamLicensePresenter();
                Logger.Log("Click activate " + selected.License.Id);
                selected.IsLocked = true;
                await this.ActivateLicensesTaskPool.Add(async () =>
                {
                    bool activated = false;
                    // Both sources go through ActivateLicense. A remote-only license first loses
                    // any local file and local part, and here success means the activation call
                    // did not throw. A local-only license counts as activated without a call. Any
                    // other source fails.
                    switch (selected.License.LicenseSource)
                    {
                        case LicenseSource.Both:
                            activated = await App.Instance.ActivateLicense(selected.License);
                            break;
                        case LicenseSource.Remote:
                            try
                            {
                                if (selected.License.LocalLicense != null) File.Delete(selected.License.LocalLicense.FileName);
                                selected.License.LocalLicense = null;
                                activated = await App.Instance.ActivateLicense(selected.License);
                                activated = true;
                            }
                            catch (Exception exc)
                            {
                                Logger.Error(exc);
                            }
                            break;
                        case LicenseSource.Local:
                            activated = true;
                            break;
                        default:
                            activated = false;
                            break;
                    }
                    // A success still needs SetActiveLicense to accept the local license before
                    // the earlier active presenter is refreshed.
                    if (activated && App.Instance.SetActiveLicense(selected.License.LocalLicense))
                    {
                        Logger.Log("Activated license " + selected.License.Id);
                        if (currentActiveLic != null)
                        {
                            Logger.Log("Refresh previous active lic " + currentActiveLic.License.Id);
                            currentActiveLic.Refresh();
                        }
                    }
                    selected.IsLocked = false;
                    // A license that activated but did not become active, whose local part is
                    // NETLOCK-protected and not expired, is sent to the NETLOCK reactivation flow.
                    if (activated && !selected.IsActive && selected.License.LocalLicense != null &&
                        selected.License.LocalLicense.ProtectionType == ProtectionType.NETLOCK &&
                        selected.License.LocalLicense.LocalStatus != LocalStatus.LICENSE_EXPIRED)
                    {
                        ReactivateNetlockLicense(selected.License);
                    }
                    if (!activated)
                    {
                        string error = selected.ReadableId + " " + Strings.MsgLicNotActivated;
                        // The error text adds a download or parse hint when the license is not
                        // downloaded and has no local part. Otherwise it adds a cannot-select hint
                        // when the license is not active.
                        if (!selected.License.IsDownloaded() && selected.License.LocalLicense == null)
                        {
                            error += " " + Strings.MsgDownloadOrParseLicError;
                        } else if (!selected.IsActive)
                        {
                            error += " " + Strings.MsgUnableSelectLic;
                        }
                        await App.ShowMetroMessageBox(Strings.MsgActivLicError, error);
                    }
                });
            }
            if (PublicConstants.IsDistSupportSubscription)
            {
                InvalidateSubTextBlock();
            }
        }
        catch (Exception exc)
        {
            Logger.Error(exc);
        }
    }

    /// <summary>
    /// Reloads the local part from its file on a long-running task, using the container or CAM
    /// parser by license kind. A missing file clears the local part. A present remote part is
    /// re-fetched. Either part is replaced only when the new value is non-null.
    /// </summary>
    private async void BtnRefreshLicense_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            Button button = (Button)sender;
            object dataContext = button.DataContext;
            LicensePresenter selected = dataContext as LicensePresenter;
            if (selected != null)
            {
                Logger.Log("Click refresh " + selected.License.Id);
                selected.IsLocked = true;
                if (selected.License.LocalLicense != null)
                {
                    if (File.Exists(selected.License.LocalLicense.FileName))
                    {
                        LocalLicense localLic = null;
                        await App.RunLongTask(() =>
                        {
                            if (selected.License.IsContainer())
                            {
                                localLic = CAMLMConnector.GetContainerLicenseFromFile(selected.License.LocalLicense.FileName, App.Instance.User);
                            }
                            else
                            {
                                localLic = CAMLMConnector.GetCAMLicenseFromFile(selected.License.LocalLicense.FileName, App.Instance.User);
                            }
                        });
                        if (localLic != null)
                        {
                            selected.License.LocalLicense = localLic;
                        }
                    } else
                    {
                        selected.License.LocalLicense = null;
                    } 
                }

                if (selected.License.RemoteLicense != null)
                {
                    RemoteLicense remoteLic = null;
                    await App.RunLongTask(() =>
                    {
                        remoteLic = App.Instance.Licensor.GetRemoteLicense(App.Instance.User, selected.License.Id, 10);
                    });
                    if (remoteLic != null)
                    {
                        selected.License.RemoteLicense = remoteLic;
                    }
                }
                selected.IsLocked = false;
                App.Instance.InvalidateBtnRunCAM();
                if (PublicConstants.IsDistSupportSubscription)
                {
                    InvalidateSubTextBlock();
                }
            }
        }
        catch (Exception exc)
        {
            Logger.Error(exc);
        }
    }

    /// <summary>
    /// A confirmation is asked when offline, when online but not signed in, or when signed in and
    /// the license is local-only. A signed-in online user deleting a license that has a remote part
    /// is not prompted, and declining any prompt stops the handler.
    /// </summary>
    private async void BtnDeleteLicense_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            Button button = (Button)sender;
            object dataContext = button.DataContext;
            LicensePresenter selected = dataContext as LicensePresenter;
            if (selected != null)
            {
                bool canDelete = true;
                string title = Strings.MsgConfirmLicActivation;
                if (await App.Instance.IsOnline())
                {
                    if (!App.Instance.User.IsAuthorized)
                    {
                        string mes = Strings.MsgNeedSignToActivateLic;
                        MessageDialogResult res = await App.ShowMetroMessageBox(title, mes, MessageDialogStyle.AffirmativeAndNegative, Strings.BtnOk, Strings.BtnCancel);
                        canDelete = res == MessageDialogResult.Affirmative;
                    } else if (selected.License.LicenseSource == LicenseSource.Local)
                    {
                        string mes = Strings.MsgLicNotAwailableInThicPC;
                        MessageDialogResult res = await App.ShowMetroMessageBox(title, mes, MessageDialogStyle.AffirmativeAndNegative, Strings.BtnOk, Strings.BtnCancel);
                        canDelete = res == MessageDialogResult.Affirmative;
                    }
                }
                else
                {
                    string mes = Strings.MsgNeedConnectToActivate;
                    MessageDialogResult res = await App.ShowMetroMessageBox(title, mes, MessageDialogStyle.AffirmativeAndNegative, Strings.BtnOk, Strings.BtnCancel);
                    canDelete = res == MessageDialogResult.Affirmative;
                }

                if (!canDelete)
                {
                    return;
                }
                bool needRefreshAll = false;
                Logger.Log("Click delete " + selected.License.Id);
                selected.IsLocked = true;
                // The local file is deleted and the local part cleared. When no remote part is
                // left, the presenter is removed from every collection and from the app's license
                // list, and the trees are refreshed. Otherwise the presenter stays and is
                // unlocked. A failed delete is logged and the presenter unlocked.
                if (selected.License.LocalLicense != null)
                {
                    try
                    {
                        File.Delete(selected.License.LocalLicense.FileName);
                        selected.License.LocalLicense = null;
                        if (selected.License.RemoteLicense == null)
                        {
                            CAMLics.Remove(selected);
                            MachineLics.Remove(selected);
                            PostsLics.Remove(selected);
                            OperationsLics.Remove(selected);
                            OthersLics.Remove(selected);
                            Lics.Remove(selected);
                            App.Instance.Licenses.Remove(selected.License);
                            needRefreshAll = true;
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.Error(exc);
                    }
                }
                if (needRefreshAll)
                {
                    TreeLics.Items.Refresh();
                    TreeMachines.Items.Refresh();
                    TreePosts.Items.Refresh();
                    TreeOperations.Items.Refresh();
                    TreeOthers.Items.Refresh();
                } else
                {
                    selected.IsLocked = false;
                }
                App.Instance.InvalidateBtnRunCAM();
            }
        }
        catch (Exception exc)
        {
            Logger.Error(exc);
        }
    }

    private async void ButtonLicsRefresh_Click(object sender, RoutedEventArgs e)
    {
        await App.Instance.RefreshAllLicenses();
    }

    private async void BtnUnbindLicense_Click(object sender, RoutedEventArgs e)
    {
        string mess = "Unbind not implemented, please contact with LicSYS team to fix it";
        await App.ShowMetroMessageBox(Strings.MsgServerUnavailable, mess);
    }

    private void BtnUserName_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            Button button = (Button)e.OriginalSource;
            if (button != null)
            {
                System.Windows.Controls.ContextMenu cm = (System.Windows.Controls.ContextMenu)button.ContextMenu;
                cm.DataContext = button.DataContext;
                button.ContextMenu.IsOpen = true;
            }
        }
        catch (Exception ex)
        {
            e.Handled = true;
        }
    }
    private void ButtonLicAdd_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            Button button = (Button)e.OriginalSource;
            if (button != null)
            {
                System.Windows.Controls.ContextMenu cm = (System.Windows.Controls.ContextMenu)button.ContextMenu;
                cm.DataContext = button.DataContext;
                button.ContextMenu.IsOpen = true;
            }
        }
        catch (Exception ex)
        {
            e.Handled = true;
        }
    }
    private async void ItemRequestNewLicense_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Online users go to the trial request page and offline users to the page that
            // generates a code.
            if (await App.Instance.IsOnline())
            {
                App.Instance.Navigate(App.Instance.RequestTrialPage);
            } else
            {
                App.Instance.Navigate(App.Instance.GenerateCMCodePage);
            }
        }
        catch (Exception exc)
        {
            Logger.Error(exc);
        }
    }
    /// <summary>
    /// A file whose extension contains "stjc" is parsed as a container license and any other file
    /// as a CAM license. When online, the remote part is then fetched by id.
    /// </summary>
    private async void ItemRequestExistingLicense_Click(object sender, RoutedEventArgs e)
    {
        LicenseManagerLib.Model.License.License license;
        App.HideMessage();
        OpenFileDialog openFileDialog = new OpenFileDialog()
        { 
            InitialDirectory = PublicConstants.CAM_LICENSES_DIR,
            Filter = "License Files|*.stj;*.stjc|All files (*.*)|*.*"
        };
        if (openFileDialog.ShowDialog().GetValueOrDefault())
        {
            try
            {
                license = new LicenseManagerLib.Model.License.License();
                await App.RunLongTask(() =>
                {
                    if (Path.GetExtension(openFileDialog.FileName).ToLower().Contains("stjc"))
                    {
                        license.LocalLicense = CAMLMConnector.GetContainerLicenseFromFile(openFileDialog.FileName, App.Instance.User);
                    }
                    else
                    {
                        license.LocalLicense = CAMLMConnector.GetCAMLicenseFromFile(openFileDialog.FileName, App.Instance.User);
                    }
                }, true);

                if (await App.Instance.IsOnline())
                {
                    license.RemoteLicense = await App.Instance.GetRemoteLicenseById(license.Id);
                }
                // A license whose combined source is Invalid is rejected as not supported.
                if (license.LicenseSource == LicenseSource.Invalid)
                {
                    App.ShowMessageInForm(Strings.MsgNotSupported, true);
                    return;
                }
                // STIS_KEY licenses are activated directly, and added to the app only if that
                // succeeds; the page returns to the license list either way. Other protection
                // types go to the activation page. Any exception in this block is reported as an
                // invalid file.
                if (LicenseManagerLib.Model.License.ProtectionTypeConverter.FromString(license.ProtectionType) == ProtectionType.STIS_KEY)
                {
                    if (await App.Instance.ActivateLicense(license))
                    {
                        App.Instance.AddLicense(license);
                        App.Instance.Navigate(App.Instance.LicensesPage);
                    } else
                    {
                        App.Instance.Navigate(App.Instance.LicensesPage);
                    }
                }
                else
                {
                    App.Instance.ActivateLicensePage.License = license;
                    App.Instance.Navigate(App.Instance.ActivateLicensePage);
                }
            }
            catch
            {
                App.ShowMessageInForm(Strings.MsgInvalidFile, true);
            }
        }
    }

    /// <summary>
    /// A signed-in user who is online gets the shop page opened through the shell; offline, a
    /// message is shown instead. A user who is not signed in is taken through SignInHandleAsync.
    /// </summary>
    private async void ItemBuyLicense_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            App.HideMessage();
            if (App.Instance.User.IsAuthorized)
            {
                try
                {
                    if (await App.Instance.IsOnline())
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = "https://shop.cam-vendor.example/buy/",
                            UseShellExecute = true
                        });
                        e.Handled = true;
                    }
                    else
                    {
                        App.ShowMessageInForm("You need internet connection to buy license", false);
                    }
                }
                catch (Exception exc)
                {
                    App.ShowMessageInForm(exc.Message, true);
                }
            }
            else
            {
                await SignInHandleAsync();
            }
        }
        catch (Exception exc) 
        {
            Logger.Error(exc);
            App.ShowMessageInForm(exc.Message, true);
        }
    }
}
