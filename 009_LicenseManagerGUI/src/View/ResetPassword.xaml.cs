/*
 * Requests a password reset for the typed login or email through App.Instance.ResetPassword and
 * shows the returned message, flagged as an error when response.success is false. On load, the
 * email of the first OAuth account pending to be linked prefills the field.
 */
using LicenseManagerLib.Controller.Log;
using LicenseManagerLib.Model.Responses;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LicenseManagerGUI.View {
    public partial class ResetPassword : Page {
        public ResetPassword() {
            InitializeComponent();
        }

        private async void BtnRePswd_Click(object sender, RoutedEventArgs e) {
            try {
                App.HideMessage();
                string loginOrEmail = TbLoginOrEmail.Text;
                Response response = await App.Instance.ResetPassword(loginOrEmail);
                if (response.success) {
                    App.ShowMessageInForm(response.message, false);
                    return;
                }
                App.ShowMessageInForm(response.message, true);
            } catch (Exception ex) {
                // Exceptions are logged and their message is shown as an error, so none escapes
                // this async void handler.
                Logger.Error(ex);
                App.ShowMessageInForm(ex.Message, true);
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) {
            if (App.Instance.OAuthUsersForLink != null && App.Instance.OAuthUsersForLink.Count > 0) {
                TbLoginOrEmail.Text = App.Instance.OAuthUsersForLink[0].Email;
            }
        }
    }
}
