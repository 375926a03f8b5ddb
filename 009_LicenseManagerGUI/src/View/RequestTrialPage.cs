/*
 * Builds, in code, a page with an explanatory text and a request button. A click clears any shown
 * message and stops with a notice if the user is not signed in. Otherwise it sends the trial
 * request off the UI thread and shows a message box with the server's message on refusal. On
 * acceptance it reloads the licences and opens the licences page.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LicenseManagerLib.Model.Responses;
using LicenseManagerLocalizer.Properties;

namespace LicenseManagerGUI.View
{
    /// <summary>
    /// Asks the licence server for a trial licence for the signed-in user.
    /// </summary>
    public class RequestTrialPage : Page
    {
        public RequestTrialPage()
        {
            Title = Strings.TitleRequestFree;
            var button = new Button { Content = Strings.BtnRequestTrial, HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(8, 2, 8, 2) };
            button.Click += BtnRequestTrial_Click;
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = Strings.TbTrialRequestWillBeSent, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10) });
            panel.Children.Add(button);
            Content = panel;
        }

        private async void BtnRequestTrial_Click(object sender, RoutedEventArgs e)
        {
            // Clears any earlier message first, so a stale notice does not stay beside the new
            // outcome.
            App.HideMessage();
            if (!App.Instance.User.IsAuthorized)
            {
                App.ShowMessageInForm(Strings.MsgMustBeAuthorized, true);
                return;
            }
            // The request runs on a worker thread so the window stays responsive; the await
            // resumes on the UI thread, where the later UI calls need to run.
            Response response = await Task.Run(() => App.Instance.Licensor.RequestTrial(App.Instance.User));
            if (!response.success)
            {
                await App.ShowMetroMessageBox(Strings.MsgTitleTrialNotAccepted, response.message);
                return;
            }
            App.ShowMessageInForm(Strings.MsgTrialAccepted, false);
            // Licences are reloaded before navigating, so the licences page already lists the new
            // trial.
            await App.Instance.LoadRemoteLicenses(true);
            App.Instance.Navigate(App.Instance.LicensesPage);
        }
    }
}
