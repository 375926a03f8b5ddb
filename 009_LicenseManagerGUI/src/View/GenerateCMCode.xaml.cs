/*
 * Shows a CM code produced by the native connector and lets the user copy it to the clipboard. The
 * Next button asks for a license file and loads it on an awaited long-running task. It then routes
 * by the result: WIBU-sourced licenses get a not-supported message, floating ones return to the
 * licenses page, and any other goes to the activation page with the loaded license. Errors in that
 * flow are logged, not shown.
 */
using LicenseManagerLib.Controller;
using LicenseManagerLib.Controller.Log;
using LicenseManagerLib.Controller.NativeConnector;
using LicenseManagerLib.Model.License;
using LicenseManagerLib.Model.Common;
using LicenseManagerLocalizer.Properties;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LicenseManagerGUI.View
{
    public partial class GenerateCMCode : Page
    {
        /// <summary>
        /// Stays empty until Page_Loaded gets a non-empty code, and the copy handler treats empty
        /// as nothing to copy.
        /// </summary>
        private string CMCode { get; set; } = "";

        public string SelectedLicenseFn = "";

        public GenerateCMCode()
        {
            InitializeComponent();
        }

        private async void BtnCMCodeNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Log("BtnCMCodeNext_Click");
                App.HideMessage();
                Logger.Log("HideMessage");
                OpenFileDialog openFileDialog1 = new OpenFileDialog()
                {
                    InitialDirectory = PublicConstants.CAM_LICENSES_DIR,
                    Filter = "License Files|*.stj;*.stjc|All files (*.*)|*.*",
                    Title = Strings.MsgSelectLicFile
                };
                Logger.Log("OpenDialog init for " + openFileDialog1.InitialDirectory);

                // On cancel, SelectedLicenseFn keeps its earlier value, and the load below still
                // runs with it.
                if (openFileDialog1.ShowDialog() == true && openFileDialog1.FileName.Length > 0)
                {
                    SelectedLicenseFn = openFileDialog1.FileName;
                }
                Logger.Log("SelectedLicenseFn " + SelectedLicenseFn);
                License license = new License();
                // Awaiting the task makes sure LocalLicense is filled before the source and
                // protection checks read it.
                await App.RunLongTask(() =>
                {
                    Logger.Log("Get cam license from file " + SelectedLicenseFn);
                    license.LocalLicense = (LocalLicense)CAMLMConnector.GetCAMLicenseFromFile(SelectedLicenseFn, App.Instance.User);
                }, true);
                
                if(license.LicenseSource == LicenseSource.WIBU)
                {
                    App.ShowMessageInForm(Strings.MsgNotSupported, true);
                    return;
                }


                if(ProtectionTypeConverter.FromString(license.ProtectionType) == ProtectionType.FLOATING)
                {
                    App.Instance.Navigate(App.Instance.LicensesPage);
                    return;
                }

                // The activation page reads the license from this property, so it is set before
                // navigating there.
                App.Instance.ActivateLicensePage.License = license;
                App.Instance.Navigate(App.Instance.ActivateLicensePage);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

        }

        private void BtnCopyCMCode_Click(object sender, RoutedEventArgs e)
        {
            if (CMCode == "")
                return;
            TextCopy.ClipboardService.SetText(CMCode);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // A new code is fetched on every load, and an empty result leaves the text box
            // unchanged.
            CMCode = CAMLMConnector.GenerateCMcode();
            if (CMCode == "")
                return;
            cmCodeBox.Text = CMCode;
        }
    }
}
