/*
 * Builds the request window's pages according to the mode. Crash-report mode hides the
 * request-type, email and cancel controls and creates a single ReportCrash page. The other modes
 * create both the default and the machine request pages. The request-type combo box drives
 * navigation: each selection shows the matching page, points the DataContext at its presenter and
 * records the chosen type on the request. Email edits switch on validation in both presenters.
 * Cancel and app exit stop archiving through the page that owns it.
 */
using SendSupportMessage.Model;
using SendSupportMessage.Model.Presenters;
using SendSupportMessage.Utils;
using SendSupportMessageLocalization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SendSupportMessage.View.ParentPages;
using static SendSupportMessage.App;

namespace SendSupportMessage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Null in crash-report mode. ReportCrashPage is set only in that mode.
        /// </summary>
        public DefaultRequest DefaultRequestPage { get; private set; }
        public MachineRequest MachineRequestPage { get; private set; }
        public ReportCrash ReportCrashPage { get; private set; }

        private AppMode applicationMode;

        /// <summary>
        /// App passes its Russian-text decision as postProcessorRequestEnabled. The post-processor
        /// request type is therefore listed only when Russian text is used.
        /// </summary>
        public MainWindow(InputParameters inputParameters, AppMode applicationMode, bool postProcessorRequestEnabled)
        {
            this.applicationMode = applicationMode;

            InitializeComponent();

            if (applicationMode == AppMode.CrashReport)
            {
                // The server check is repeated here. When it fails, archiving is stopped, the
                // process exits with temp folder deletion, and return skips the rest of the
                // constructor.
                if (RequestSender.IsDornezoServerAPIOnline(PublicConstants.UrlApiPublic))
                {
                    CbRequestTypeLabel.Visibility = System.Windows.Visibility.Collapsed;
                    CbRequestType.Visibility = System.Windows.Visibility.Collapsed;
                    TbEmailLabel.Visibility = System.Windows.Visibility.Collapsed;
                    TbEmail.Visibility = System.Windows.Visibility.Collapsed;
                    BtnCancel.Visibility = System.Windows.Visibility.Collapsed;
                    ReportCrashPage = new ReportCrash(inputParameters, this);

                    this.Height = 360;
                    this.Width = 420;
                }
                else
                {
                    StopCurrentArchiving();
                    ShutDown(true);
                    return;
                }                
            }
            else
            {
                DefaultRequestPage = new DefaultRequest(inputParameters, this);
                MachineRequestPage = new MachineRequest(inputParameters, this);
            }

            // The combo box stays disabled, but the selection made further down still sets its
            // item.
            if (inputParameters.SelectSupportRequestType)
            {
                RequestTypePresenter.ChangeRequestTypeSupportHeader(SendSupportMessageLocalization.Properties.Strings.Feedback);
                CbRequestType.SelectedIndex = 0;
                CbRequestType.IsEnabled = false;
            }
            if (inputParameters.DisableMessageLimits)
            {
                // The limit is set on the SupportRequest type itself, so it affects every request
                // the app builds.
                SupportRequest.MessageMinLength = 0;                
            }

            List<RequestTypePresenter> requestTypes = LoadRequestTypeItems(postProcessorRequestEnabled);
            CbRequestType.ItemsSource = requestTypes;
            if (requestTypes.Count > 0)
            {
                // Post-processor mode selects the last item, a crash selects the second and
                // everything else the first. These positions follow the enum order of RequestType
                // as loaded below. Setting SelectedItem raises SelectionChanged, which performs
                // the first navigation.
                if (applicationMode == AppMode.RequestPostprocessor && postProcessorRequestEnabled)
                {
                    CbRequestType.SelectedItem = requestTypes[requestTypes.Count - 1];
                }
                else if (inputParameters.Crash || applicationMode == AppMode.CrashReport)
                {
                    CbRequestType.SelectedItem = requestTypes[1];
                }
                else
                {
                    CbRequestType.SelectedItem = requestTypes[0];
                }
            }
        }

        /// <summary>
        /// Adds the RequestType values in enum order and leaves out PostProcessorRequest when it is
        /// disabled. If something throws, ExceptError logs it and a partial list is returned.
        /// </summary>
        private List<RequestTypePresenter> LoadRequestTypeItems(Boolean postProcessorRequestEnabled)
        {
            List<RequestTypePresenter> requestTypes = new List<RequestTypePresenter>();
            App.ExceptError(delegate ()
            {
                foreach (RequestType val in Enum.GetValues(typeof(RequestType)).Cast<RequestType>())
                {
                    if (postProcessorRequestEnabled || val != RequestType.PostProcessorRequest)
                    {
                        requestTypes.Add(new RequestTypePresenter(val));
                    }
                }
            });
            return requestTypes;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            StopCurrentArchiving();
            ShutDown(true);
        }
        private void CbRequestType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The checks skip empty or foreign selections. The crash page is used only for BugInfo
            // in crash-report mode. Every other type goes to the default page, with its Type
            // updated to the selection.
            if (e.AddedItems.Count > 0 && e.AddedItems[0] != null && e.AddedItems[0] is RequestTypePresenter)
            {
                RequestType val = ((RequestTypePresenter)e.AddedItems[0]).Value;

                if (val == RequestType.PostProcessorRequest)
                {
                    FrameMain.Navigate(MachineRequestPage);
                    this.DataContext = MachineRequestPage.PostprocessorRequestPresenter;
                }
                else if (val == RequestType.BugInfo && applicationMode == AppMode.CrashReport)
                {
                    Title = SendSupportMessageLocalization.Properties.Strings.WindowTittleCrashReport;
                    FrameMain.Navigate(ReportCrashPage);
                    ReportCrashPage.SupportRequestPresener.SupportRequest.Type = val;
                    this.DataContext = ReportCrashPage.SupportRequestPresener;
                }
                else
                {
                    FrameMain.Navigate(DefaultRequestPage);
                    DefaultRequestPage.SupportRequestPresener.SupportRequest.Type = val;
                    this.DataContext = DefaultRequestPage.SupportRequestPresener;
                }
            }
        }

        private void TbEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Crash-report mode returns early because the default and machine pages are null
            // there. Neither presenter validates the address until the first edit. After it, both
            // do, so validation stays on when the user switches request type.
            if (applicationMode == AppMode.CrashReport)
            {
                return;
            }
            if (!this.DefaultRequestPage.SupportRequestPresener.EmailValidationEnabled)
            {
                this.DefaultRequestPage.SupportRequestPresener.EnableMailValidation();
            }
            if (!this.MachineRequestPage.PostprocessorRequestPresenter.EmailValidationEnabled)
            {
                this.MachineRequestPage.PostprocessorRequestPresenter.EnableMailValidation();
            }
        }
        private void MetroWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove runs only for the left button. Any exception it raises is logged by
            // ExceptError instead of escaping the event handler.
            ExceptError(delegate ()
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    this.DragMove();
                }
            });
        }
 
        /// <summary>
        /// In crash-report mode the archiving belongs to the crash page, which may still be null if
        /// the constructor exited early. In other modes only the default page is stopped.
        /// </summary>
        public void StopCurrentArchiving()
        {
            if (applicationMode == AppMode.CrashReport)
            {
                ReportCrashPage?.StopCurrentArchiving();
            }
            else
            {
                DefaultRequestPage.StopCurrentArchiving();
            }
        }        
    }
}
