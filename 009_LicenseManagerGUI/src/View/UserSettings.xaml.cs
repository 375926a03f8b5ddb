/*
 * Fills the profile fields from the authorized user when the page loads, falling back to the first
 * linked OAuth account when the user has neither name nor email, and opens the linked-accounts web
 * page in the default browser.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace LicenseManagerGUI.View {
    public partial class UserSettings : Page {
        public UserSettings() {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) {
            App.HideMessage();
            if (App.Instance.User.IsAuthorized) {
                if (App.Instance.User.Name.Length > 0 || !string.IsNullOrEmpty(App.Instance.User.Email)) {
                    // Split with an empty separator array splits on whitespace; only the first two
                    // words are used, so "first middle last" gives "first" and "middle". An empty
                    // name with an email set leaves the name boxes untouched.
                    string[] nameParts = App.Instance.User.Name.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
                    if (nameParts.Length != 0) {
                        textBoxFirstName.Text = nameParts[0];
                        if (nameParts.Length > 1) {
                            textBoxLastName.Text = nameParts[1];
                        } else {
                            textBoxLastName.Text = "";
                        }
                    }
                    if (App.Instance.User.Email != null) {
                        textBoxEmail.Text = App.Instance.User.Email;
                    }
                    if (App.Instance.User.Phone != null) {
                        textBoxPhone.Text = App.Instance.User.Phone;
                    }
                } else if (App.Instance.User.LinkedOAuthUsers.Count > 0) {
                    textBoxFirstName.Text = App.Instance.User.LinkedOAuthUsers[0].Name;
                    textBoxEmail.Text = App.Instance.User.LinkedOAuthUsers[0].Email;
                }
            }
        }

        private void BtnManageLinkedAccounts_Click(object sender, RoutedEventArgs e) {
            Process.Start(new ProcessStartInfo {
                FileName = "https://webservices.vendor.example/keycloak/realms/licsys/account/#/security/linked-accounts",
                UseShellExecute = true
            });
            e.Handled = true;
        }
    }
}
