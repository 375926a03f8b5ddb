/*
 * Support page that shows the dealer map link and call text depending on conditions, and prefills
 * the email box for an authorized user. The online documentation link opens a knowledge-base URL
 * through the shell, or a local compiled help file when offline and the file exists. The send
 * handler checks the email and message in order and stops at the first failure with a localized
 * message and focus on that box. Only after every check passes does it build a support message
 * record and report the response outcome.
 */
using LicenseManagerLib.Controller;
using LicenseManagerLib.Controller.Log;
using LicenseManagerLib.Model.Common;
using LicenseManagerLib.Model.Requests;
using LicenseManagerLib.Model.Responses;
using LicenseManagerLocalizer.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LicenseManagerGUI.View
{
    public partial class Help : Page
    {
        /// <summary>
        /// Local compiled help file under the languages folder, opened by the online-documentation
        /// handler when IsOnline is false.
        /// </summary>
        readonly string PathToDornezoCAMHelp = PublicConstants.LanguagesPath + "\\DornezoCAM.chm";

        public Help()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The dealer map link appears only when online. Email is prefilled only for an authorized
        /// user, and the call text appears only in the Dalvador distribution.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (await App.Instance.IsOnline())
            {
                DealersMapLink.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                DealersMapLink.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (App.Instance.User.IsAuthorized)
            {
                TbEmail.Text = App.Instance.User.Email;
            }
            if (PublicConstants.IsDalvadorDist)
            {
                TbCall.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                TbCall.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void LinkDocumentaionOffline_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            App.ShowMessageInForm(Strings.MsgOpenCHM, true);
        }

        private async void HyperLinkDocumentaionOnline_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (await App.Instance.IsOnline())
                {
                    // UseShellExecute hands the URL to the shell, so the default browser opens it
                    // instead of Process.Start treating it as an executable.
                    var sInfo = new ProcessStartInfo()
                    {
                        FileName = "https://kb.example/display/SKB",
                        UseShellExecute = true
                    };

                    Process.Start(sInfo);

                    e.Handled = true;
                }
                else
                {
                    // When offline and the file is missing, nothing opens, but the click is still
                    // marked handled.
                    if (File.Exists(PathToDornezoCAMHelp))
                    {
                        var sInfo = new ProcessStartInfo()
                        {
                            FileName = PathToDornezoCAMHelp,
                            UseShellExecute = true
                        };
                        Process.Start(sInfo);
                    }
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                // Failures from IsOnline or Process.Start are shown to the user but not logged.
                App.ShowMessageInForm(ex.Message, true);
            }
        }

        private void OpenDealersMap_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                App.HideMessage();
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri)
                {
                    UseShellExecute = true
                });
                // Marking the event handled stops the hosting frame from also navigating to the
                // URI itself.
                e.Handled = true;

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                App.ShowMessageInForm(ex.Message, true);
            }
        }

        private async void BtnSendMessage_Click(object sender, RoutedEventArgs e)
        {
            App.HideMessage();
            
            string email = TbEmail.Text;
            
            // Checks run in this order: empty email, then email format, then empty message.
            if (email.Length == 0)
            {
                App.ShowMessageInForm(Strings.MsgMustEnterEmail, true);
                TbEmail.Focus();
                return;
            }

            if (!Regex.IsMatch(email, "^[a-zA-Z][\\w\\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\\w\\.-]*[a-zA-Z0-9]\\.[a-zA-Z][a-zA-Z\\.]*[a-zA-Z]$"))
            {
                App.ShowMessageInForm(Strings.MsgEnterVaidEmail, true);
                // Selecting the whole entry lets the user retype the address at once.
                TbEmail.Select(0, TbEmail.Text.Length);
                TbEmail.Focus();
                return;
            }

            string message = TbMessage.Text;

            if(message.Length == 0)
            {
                App.ShowMessageInForm(Strings.MsgEnterSupportMessage, true);
                TbMessage.Focus();
                return;
            }

            App.ShowMessageInForm("", false);

            // licId 0 and setMailDefault false are fixed values, and the reply address and text
            // come from the checked boxes.
            SupportMessageInfo messageInfo = new SupportMessageInfo();
            messageInfo.licId = 0;
            messageInfo.replyTo = email;
            messageInfo.setMailDefault = false;
            messageInfo.message = message;
            
            try
            {
                Response response = new Response();
                response.success = false;

                if (response.success)
                {
                    App.ShowMessageInForm(Strings.MsgHelpSended, false);

                    // Only the message box is cleared, so the email stays filled for another
                    // message.
                    TbMessage.Text = "";
                }
                else
                {
                    App.ShowMessageInForm(response.message, true);
                }
            }
            catch (Exception ex)
            {
                App.ShowMessageInForm("Success: false. " + ex.Message, true);
                Logger.Error(ex);
            }
        }
    }
}
