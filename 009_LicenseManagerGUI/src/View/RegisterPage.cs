/*
 * Builds a page in code with an explanatory text and a button. The button opens the sign-in
 * realm's OpenID Connect registration page in the default browser. Any failure to start it is
 * shown as a message in the form.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using LicenseManagerLib.Model.Common;
using LicenseManagerLocalizer.Properties;

namespace LicenseManagerGUI.View
{
    /// <summary>
    /// Account creation: the sign-in realm's registration page opens in the browser.
    /// </summary>
    public class RegisterPage : Page
    {
        public RegisterPage()
        {
            Title = Strings.TitleRegister;
            var button = new Button { Content = Strings.BtnCreateAccount, HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(8, 2, 8, 2) };
            button.Click += BtnCreateAccount_Click;
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = Strings.ByClickingCreateAccount, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10) });
            panel.Children.Add(button);
            Content = panel;
        }

        private void BtnCreateAccount_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears any earlier message first, so only this attempt's error, if any, is
                // shown.
                App.HideMessage();
                string authority = PublicConstants.KEYCLOAK_LICSYS_AUTHORITY_URL;
                // The URL asks for an authorization code with scope openid for the desktop client
                // and returns the browser to the realm's account page. The redirect is escaped
                // because it sits inside the query string. UseShellExecute lets the shell open the
                // URL in the browser rather than run it as a program.
                Process.Start(new ProcessStartInfo
                {
                    FileName = authority + "/protocol/openid-connect/registrations?response_type=code&scope=openid&client_id="
                        + PublicConstants.GetKeycloakWebClientAuth.ClientId + "&redirect_uri=" + Uri.EscapeDataString(authority + "/account"),
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                App.ShowMessageInForm(ex.Message, true);
            }
        }
    }
}
