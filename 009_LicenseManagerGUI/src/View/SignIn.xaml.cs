/*
 * Sign-in page with login/password, dongle, browser-account and Google or Facebook paths, all
 * acting on the shared App.Instance.User. The login/password and dongle paths fill that user and
 * hand it to DoSignIn, which authorizes, links OAuth accounts pending in
 * App.Instance.OAuthUsersForLink, saves the user, loads licenses and navigates to the licenses
 * page. The browser and social handlers run their own authorization and a shorter follow-up. The
 * dongle combobox and the login/password grid take turns being visible.
 */
using LicenseManagerLib.Controller.ApiConnector.Client_v2;
using LicenseManagerLib.Controller.Log;
using LicenseManagerLib.Model.ApiModel.Responses;
using LicenseManagerLib.Model.Common;
using LicenseManagerLib.Model.Dongle;
using LicenseManagerLib.Model.Responses;
using LicenseManagerLib.Model.User;
using LicenseManagerLocalizer.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LicenseManagerGUI.View {
    public partial class SignIn : Page {
        public bool NeedRedirectToLicensesPage { get; set; }

        public SignIn() {
            InitializeComponent();
        }

        /// <summary>
        /// The social sign-in group is shown only when no OAuth accounts are pending to be linked.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e) {
            ChangeSocialAuthVisibility(App.Instance.OAuthUsersForLink == null || App.Instance.OAuthUsersForLink.Count == 0);
        }

        /// <summary>
        /// Showing the group also hides the connect-account text; hiding the group leaves that text
        /// as it was.
        /// </summary>
        public void ChangeSocialAuthVisibility(bool visible) {
            GbSocialNetworks.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            if (GbSocialNetworks.Visibility == Visibility.Visible) {
                ChangeConnectToSocialTextBlockVisibiliy(false);
            }
        }

        public void ChangeConnectToSocialTextBlockVisibiliy(bool visible) {
            TextBlockConnectAccount.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ClearLoginData() {
            TextBoxDornezoID.Text = "";
            TextBoxPassword.Password = "";
            CheckBoxRememberMe.IsChecked = false;
        }

        /// <summary>
        /// Sets the shared user's login, then, only with dongles connected, marks the user as
        /// authorized by the first dongle whose IsConstainsUser accepts the login, with password
        /// "dongle:" plus that dongle's Id. If none matches, the other user fields keep their old
        /// values and DoSignIn still runs when needSignIn is true.
        /// </summary>
        public void PrepareDongleUserAndSignIn(string dongleUser, bool needShowCombobox = true, bool needSignIn = true) {
            User user = App.Instance.User;
            user.Login = dongleUser;
            Logger.Log("[PrepareDongleUserAndSignIn] Prepare user: " + dongleUser + " for auth", LogMessageLevel.Info);
            // With no dongles connected, only the login change and a log entry happen.
            if (App.Instance.ConnectedDongles.Count > 0) {
                if (needShowCombobox) {
                    App.Instance.LicensesPage.ShowDonglesCombobox(dongleUser);
                }
                foreach (Dongle dongle in App.Instance.ConnectedDongles) {
                    if (dongle.IsConstainsUser(user.Login)) {
                        user.IsAuthorizedByDongle = true;
                        user.AuthorizedUserDongle = dongle;
                        user.Pass = "dongle:" + dongle.Id;
                        user.IsRememberMe = true;
                        break;
                    }
                }
                if (needSignIn) {
                    DoSignIn(user);
                }
            } else {
                Logger.Log("Executed PrepareDongleUserAndSignIn but connected dongles not found", LogMessageLevel.Info);
            }
        }

        /// <summary>
        /// The first empty box, login before password, gets an error message and the focus, and
        /// sign-in is skipped. Remember-me is forced true regardless of CheckBoxRememberMe.
        /// </summary>
        public void PrepareUserAndSignIn() {
            User user = App.Instance.User;
            if (TextBoxDornezoID.Text.Length == 0) {
                App.ShowMessageInForm(Strings.MsgEnterLoginOrEmail, true);
                TextBoxDornezoID.Focus();
                return;
            }
            if (TextBoxPassword.Password.Length == 0) {
                App.ShowMessageInForm(Strings.MsgEnterPass, true);
                TextBoxPassword.Focus();
                return;
            }
            user.Login = TextBoxDornezoID.Text;
            user.Pass = TextBoxPassword.Password;
            user.IsRememberMe = true;
            DoSignIn(user);
        }

        /// <summary>
        /// Authorize is called without the user; both callers pass App.Instance.User, so user and
        /// App.Instance.User are the same object below. A null user returns right after the message
        /// is hidden.
        /// </summary>
        private async void DoSignIn(User user) {
            App.HideMessage();
            if (user == null) {
                return;
            }
            AuthorizeResponseNewApi authorizeResponse = await App.Instance.Authorize();
            // On success the order is: link pending OAuth accounts, refresh authorization on the
            // licenses page, save, reload local licenses, sync sub-licenses, load remote licenses,
            // refresh the list, check the subscription, then navigate.
            if (user.IsAuthorized) {
                // Successful links are collected and removed afterwards, since removing from
                // OAuthUsersForLink inside its own foreach would throw; failed ones stay pending.
                List<OAuthUser> linkedUsers = new List<OAuthUser>();
                foreach (OAuthUser oAuthUser in App.Instance.OAuthUsersForLink) {
                    if ((await App.Instance.LinkSocialToUser(oAuthUser)).success) {
                        linkedUsers.Add(oAuthUser);
                    }
                }
                foreach (OAuthUser linkedUser in linkedUsers) {
                    App.Instance.OAuthUsersForLink.Remove(linkedUser);
                    App.Instance.User.LinkedOAuthUsers.Add(linkedUser);
                }
                ChangeSocialAuthVisibility(true);
                Logger.Log("Run InvalidateAuthorization in DoSignIn - SignIn", LogMessageLevel.Info);
                App.Instance.LicensesPage.InvalidateAuthorization(false);
                if (user.IsRememberMe) {
                    await App.Instance.SaveUser();
                }
                await App.RunLongTask(new App.LongProc(App.Instance.SimpleReloadLocalLicenses), true);
                await App.Instance.SyncSubLicsAsync(user);
                // With StartLicenseManagerFirst set and no activated license for CAM, the optimal
                // remote license is loaded and activated; otherwise licenses are only loaded, here
                // with false where the browser and social handlers pass true.
                if (App.StartLicenseManagerFirst && !App.Instance.IsActivatedLicenseForCAMExists()) {
                    await App.Instance.LoadRemoteLicensesAndActivateOptimal();
                } else {
                    await App.Instance.LoadRemoteLicenses(false);
                }
                App.Instance.LicensesPage.InvalidateLics(App.Instance.Licenses);
                await App.Instance.CheckSubscription();
                App.Instance.Navigate(App.Instance.LicensesPage);
            } else if (App.Instance.User.Pass.StartsWith("google:")) {
                BtnGoogleSignIn_Click(this, null);
            } else if (App.Instance.User.Pass.StartsWith("facebook:")) {
                BtnFacebookSignIn_Click(this, null);
            } else {
                // Any other failure clears the dongle authorization and shows the server message
                // as an error.
                App.Instance.User.AuthorizedUserDongle = null;
                App.Instance.User.IsAuthorizedByDongle = false;
                App.ShowMessageInForm(authorizeResponse.message, true);
                Logger.Log(authorizeResponse.message, LogMessageLevel.Info);
            }
        }

        /// <summary>
        /// With persons in the dongle combobox and a dongle connected, the selected person signs in
        /// through the dongle path; otherwise the typed login and password are used.
        /// </summary>
        private void BtnSignIn_Click(object sender, RoutedEventArgs e) {
            if (ComboboxDonglePersonsDTO.HasItems && App.Instance.ConnectedDongles.Count > 0) {
                PersonDTO person = ComboboxDonglePersonsDTO.SelectedItem as PersonDTO;
                PrepareDongleUserAndSignIn(person.Login, true, true);
                return;
            }
            PrepareUserAndSignIn();
        }

        /// <summary>
        /// After browser authorization succeeds, this refreshes authorization, saves, syncs
        /// sub-licenses, loads licenses as DoSignIn does and sends quiz answers with 20, but links
        /// no OAuth accounts, reloads no local licenses and checks no subscription. This handler
        /// shows nothing on failure.
        /// </summary>
        private async void BtnDornezoIdSignIn_Click(object sender, RoutedEventArgs e) {
            App.HideMessage();
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            App.Instance.User.IsRememberMe = true;
            await App.Instance.GetAuthorizeViaBrowser(cancellationTokenSource);
            if (App.Instance.User.IsAuthorized) {
                Logger.Log("Run InvalidateAuthorization in DornezoIdSignIn", LogMessageLevel.Info);
                App.Instance.LicensesPage.InvalidateAuthorization(false);
                if (App.Instance.User.IsRememberMe) {
                    await App.Instance.SaveUser();
                }
                await App.Instance.SyncSubLicsAsync(App.Instance.User);
                if (App.StartLicenseManagerFirst && !App.Instance.IsActivatedLicenseForCAMExists()) {
                    await App.Instance.LoadRemoteLicensesAndActivateOptimal();
                } else {
                    await App.Instance.LoadRemoteLicenses(true);
                }
                App.Instance.Personalizer.SendQuizAnswers(App.Instance.User, 20);
                App.Instance.Navigate(App.Instance.LicensesPage);
            }
        }

        /// <summary>
        /// On success syncs sub-licenses, loads licenses and navigates, without saving the user;
        /// DoSignIn also calls this with null event args to retry a stored Google login.
        /// </summary>
        private async void BtnGoogleSignIn_Click(object sender, RoutedEventArgs e) {
            App.HideMessage();
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            App.Instance.User.IsRememberMe = true;
            await App.Instance.StartSocialAuthorization(OAUthProvider.Google, cancellationTokenSource);
            if (App.Instance.User.IsAuthorized) {
                await App.Instance.SyncSubLicsAsync(App.Instance.User);
                if (App.StartLicenseManagerFirst && !App.Instance.IsActivatedLicenseForCAMExists()) {
                    await App.Instance.LoadRemoteLicensesAndActivateOptimal();
                } else {
                    await App.Instance.LoadRemoteLicenses(true);
                }
                App.Instance.Navigate(App.Instance.LicensesPage);
            }
        }

        /// <summary>
        /// Same sequence as the Google handler, with the Facebook provider.
        /// </summary>
        private async void BtnFacebookSignIn_Click(object sender, RoutedEventArgs e) {
            App.HideMessage();
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            App.Instance.User.IsRememberMe = true;
            await App.Instance.StartSocialAuthorization(OAUthProvider.Facebook, cancellationTokenSource);
            if (App.Instance.User.IsAuthorized) {
                await App.Instance.SyncSubLicsAsync(App.Instance.User);
                if (App.StartLicenseManagerFirst && !App.Instance.IsActivatedLicenseForCAMExists()) {
                    await App.Instance.LoadRemoteLicensesAndActivateOptimal();
                } else {
                    await App.Instance.LoadRemoteLicenses(true);
                }
                App.Instance.Navigate(App.Instance.LicensesPage);
            }
        }

        private void BtnDongleSignIn_Click(object sender, RoutedEventArgs e) {
            try {
                App.HideMessage();
                List<PersonDTO> users = new List<PersonDTO>();
                // The click runs on the UI thread, so Invoke executes at once and users is filled
                // before the next line.
                Dispatcher.Invoke(new Action(() => {
                    users.AddRange(App.Instance.LoadDonglesData());
                }));
                // The method goes on after this message; the empty list then hides the combobox
                // and no sign-in follows.
                if (App.Instance.ConnectedDongles.Count == 0) {
                    App.ShowMessageInForm("Dongles not found", true);
                }
                App.Instance.LicensesPage.SetDongleUsersToComboBox(users);
                SetDongleUsersToComboBox(users);
                if (users.Count > 0) {
                    PrepareDongleUserAndSignIn(users[0].Login, true, true);
                }
            } catch (Exception ex) {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Null is ignored; an empty list shows the login/password grid instead; otherwise the list
        /// is bound with its first person selected.
        /// </summary>
        public void SetDongleUsersToComboBox(List<PersonDTO> users) {
            if (users == null) {
                return;
            }
            Dispatcher.Invoke(new Action(() => {
                if (users.Count == 0) {
                    HideDonglesCombobox();
                    return;
                }
                ShowDonglesCombobox();
                ComboboxDonglePersonsDTO.ItemsSource = users;
                ComboboxDonglePersonsDTO.SelectedIndex = 0;
            }));
        }

        /// <summary>
        /// In the IsPractikDist build, accounts are created on a web page opened in the default
        /// browser, which needs IsOnline to be true; offline, a non-error message is shown. Other
        /// builds open the in-app register page.
        /// </summary>
        private async void CreateAccount_Click(object sender, RoutedEventArgs e) {
            bool isPractik = PublicConstants.IsPractikDist;
            if (isPractik) {
                try {
                    if (await App.Instance.IsOnline() & isPractik) {
                        Process.Start(new ProcessStartInfo {
                            FileName = "https://www.vendor.example/sign-in/?redirect_to=https%3A%2F%2Fwww.vendor.example%2Fcam%2Fpractik%2F",
                            UseShellExecute = true
                        });
                        e.Handled = true;
                        return;
                    }
                    App.ShowMessageInForm(Strings.MsgNeedInternetForUsePractik, false);
                } catch (Exception ex) {
                    App.ShowMessageInForm(ex.Message, true);
                }
            } else {
                App.Instance.Navigate(App.Instance.RegisterPage);
            }
        }

        /// <summary>
        /// Selects the whole password when focus came by Tab, so typing replaces it.
        /// </summary>
        private void TextBoxPassword_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            try {
                if (e.KeyboardDevice.IsKeyDown(Key.Tab)) {
                    ((PasswordBox)sender).SelectAll();
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Enter always takes the login/password path, skipping the dongle check in
        /// BtnSignIn_Click.
        /// </summary>
        private void TextBoxPassword_KeyDown(object sender, KeyEventArgs e) {
            try {
                if (e.KeyboardDevice.IsKeyDown(Key.Enter)) {
                    PrepareUserAndSignIn();
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// BeginInvoke queues the change to run after the current UI work; Hidden keeps the layout
        /// space of the hidden control.
        /// </summary>
        public void ShowDonglesCombobox() {
            Dispatcher.BeginInvoke(new Action(() => {
                ComboboxDonglePersonsDTO.Visibility = Visibility.Visible;
                GridDefaultLoginPass.Visibility = Visibility.Hidden;
            }));
        }

        public void HideDonglesCombobox() {
            Dispatcher.BeginInvoke(new Action(() => {
                ComboboxDonglePersonsDTO.Visibility = Visibility.Hidden;
                GridDefaultLoginPass.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// If the first pending OAuth account has an email, the reset is requested for it here;
        /// otherwise the reset page opens. Exceptions are logged but not shown, unlike on the reset
        /// page.
        /// </summary>
        private async void ForgotLink_Click(object sender, RoutedEventArgs e) {
            try {
                App.HideMessage();
                if (App.Instance.OAuthUsersForLink != null && App.Instance.OAuthUsersForLink.Count > 0 && App.Instance.OAuthUsersForLink[0].Email != null && App.Instance.OAuthUsersForLink[0].Email.Length > 0) {
                    string email = App.Instance.OAuthUsersForLink[0].Email;
                    Response response = await App.Instance.ResetPassword(email);
                    if (response.success) {
                        App.ShowMessageInForm(response.message, false);
                        return;
                    }
                    App.ShowMessageInForm(response.message, true);
                    return;
                }
                App.Instance.Navigate(App.Instance.ResetPasswordPage);
            } catch (Exception ex) {
                Logger.Error(ex);
            }
        }
    }
}
