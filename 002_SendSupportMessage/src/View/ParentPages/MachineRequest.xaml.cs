/*
 * Collects a list of machines for a postprocessor request and sends it. The constructor copies the
 * input parameters into a shared PostprocessorRequestPresenter, creates one child page per machine
 * category and fills the machine type combo box. Choosing a type shows the matching child page in
 * the frame. AddMachine_Click validates the shared CurrentMachine and the chosen page's presenter,
 * turns that page's combo selections into parameters, and stores a clone in MachineList before
 * resetting the inputs. Removal and row numbering keep the grid in step with MachineList, and
 * SendMachineRequest_Click checks the list and the email before running the send behind a progress
 * dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SendSupportMessage.Controller;
using SendSupportMessage.Model;
using SendSupportMessage.Model.Presenters;
using SendSupportMessage.Model.Presenters.EnumPresenters;
using SendSupportMessage.View.ChildPages;
using SendSupportMessageLocalization.Properties;

namespace SendSupportMessage.View.ParentPages
{
    /// <summary>
    /// Страница запроса станка
    /// </summary>
    public partial class MachineRequest
    {
        #region Свойства

        /// <summary>
        /// The child pages are created once in the constructor and reused, so values entered on a
        /// page stay there until that page's presenter is cleared.
        /// </summary>
        public MillingMachine MillingMachinePage { get; private set; }

        public LatheMachine LatheMachinePage { get; private set; }

        public RobotMachine RobotMachinePage { get; private set; }

        public OtherMachine OtherMachinePage { get; private set; }

        /// <summary>
        /// One shared instance is edited for every machine; the list receives Clone results of it,
        /// and its fields are cleared after each add.
        /// </summary>
        public Machine CurrentMachine { get; private set; }

        /// <summary>
        /// Initialized inline, so it already exists when the constructor calls FillFields.
        /// </summary>
        public PostprocessorRequestPresenter PostprocessorRequestPresenter = new PostprocessorRequestPresenter();

        #endregion

        #region Приваты

        /// <summary>
        /// Used only to focus the main window's email box when email validation fails.
        /// </summary>
        readonly MainWindow MainWindow;
         
        /// <summary>
        /// Выбранная вкладка для добавления параметров станка
        /// </summary>
        private Page SelectedPage;

        #endregion

        #region Констурктор

        public MachineRequest(InputParameters inputParameters, MainWindow mainWindow)
        {
            // Must run before FillFields, which assigns MachineListGrid.ItemsSource.
            InitializeComponent();

            FillFields(inputParameters);

            MillingMachinePage = new MillingMachine();
            LatheMachinePage = new LatheMachine();
            RobotMachinePage = new RobotMachine();
            OtherMachinePage = new OtherMachine();

            MainWindow = mainWindow;

            CurrentMachine = new Machine();

            // Lets XAML bindings resolve against this page's properties, such as CurrentMachine
            // and PostprocessorRequestPresenter.
            DataContext = this;

            CbMachineType.ItemsSource = LoadMachineTypeItems();
        }

        #endregion

        #region Инициализация компонентов

        /// <summary>
        /// Builds one MachineTypePresenter for each member of Machine.MachineType, in enum order,
        /// inside App.ExceptError.
        /// </summary>
        private IEnumerable<MachineTypePresenter> LoadMachineTypeItems()
        {
            var machineTypeList = new List<MachineTypePresenter>();

                App.ExceptError(delegate
                {
                    foreach (Machine.MachineType machineType in Enum.GetValues(typeof(Machine.MachineType)).Cast<Machine.MachineType>())
                    {
                        machineTypeList.Add(new MachineTypePresenter(machineType));
                    }
                });

            return machineTypeList;
        }

        #endregion

        #region Инициализация страниц параметров станка в зависимости от типа

        /// <summary>
        /// Records the chosen type on CurrentMachine and shows its parameter page; TurnMilling and
        /// Lathe share the lathe page.
        /// </summary>
        private void CbMachineType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 && e.AddedItems[0] != null && e.AddedItems[0] is MachineTypePresenter)
            {
                var machineType = ((MachineTypePresenter)e.AddedItems[0]).Value;

                // Set before the switch, so even a type with no case is recorded.
                CurrentMachine.MType = machineType;

                switch (machineType)
                {
                    case Machine.MachineType.Milling:
                        SelectedPage = MillingMachinePage;
                        break;

                    case Machine.MachineType.TurnMilling:
                    case Machine.MachineType.Lathe:
                        SelectedPage = LatheMachinePage;
                        break;

                    case Machine.MachineType.Robot:
                        SelectedPage = RobotMachinePage;
                        break;

                    case Machine.MachineType.Other:
                        SelectedPage = OtherMachinePage;
                        break;
                    // An unlisted type leaves SelectedPage unchanged, so the frame navigates to
                    // the previously shown page again, or to null if none was shown yet.
                    default:
                        break;
                }

                FrameMachineParams.Navigate(SelectedPage);
            }
            else
            {
                // Reached when the event carries no MachineTypePresenter, for example when the
                // selection is cleared, and falls back to the page for other machines.
                SelectedPage = OtherMachinePage;
                FrameMachineParams.Navigate(SelectedPage);
            }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Starts MachineList empty and binds the grid straight to that List; a List raises no
        /// change notifications, so every later add or remove calls Items.Refresh.
        /// </summary>
        private void FillFields(InputParameters inputParameters)
        {
            PostprocessorRequestPresenter.AppName = inputParameters.CAMName;
            PostprocessorRequestPresenter.Email = inputParameters.Email;
            PostprocessorRequestPresenter.LicId = inputParameters.LicId;

            PostprocessorRequestPresenter.MachineList = new List<Machine>();

            //Загрузка информации в грид
            MachineListGrid.ItemsSource = PostprocessorRequestPresenter.MachineList;
        }

        #endregion

        #region Действия на странице

        private void AddMachine_Click(object sender, RoutedEventArgs e)
        {
            // Validation is switched on for all presenters first, so their errors show even when
            // an early return follows.
            CurrentMachine.EnableErrorValidation();
            MillingMachinePage.MillingMachinePresenter.EnableErrorValidation();
            LatheMachinePage.LatheMachinePresenter.EnableErrorValidation();
            RobotMachinePage.RobotMachinePresenter.EnableErrorValidation();

            var item = CbMachineType.SelectedItem;

            if (item != null && item is MachineTypePresenter)
            {
                var mType = ((MachineTypePresenter) item).Value;

                // Name and CNC checks run before anything is built, so a failure leaves both the
                // list and CurrentMachine's entries unchanged.
                if (CurrentMachine.IsValidMachineName() == false)
                {
                    return;
                }

                if (CurrentMachine.IsValidCncName() == false)
                {
                    return;
                }

                // A fresh list for each add keeps one machine's parameters from carrying over into
                // the next clone.
                CurrentMachine.MachineParameterList = new List<Machine.MachineParameter>();

                switch (mType)
                {
                    case Machine.MachineType.Milling:
                        MillingMachinePage.MillingMachinePresenter.EnableErrorValidation();

                        // A null presenter means no axes count was chosen; the add is aborted and
                        // nothing enters MachineList.
                        if (MillingMachinePage.MillingMachinePresenter.MillingAxesPresenter == null)
                        {
                            return;
                        }

                        // The value stored is the combo's SelectedItem object, keyed by the field
                        // constant.
                        CurrentMachine.MachineParameterList.Add(
                            new Machine.MachineParameter(PublicConstants.AMOCRMMILLINGAXESCOUNTFIELD, MillingMachinePage.CbMillingAxesCount.SelectedItem));

                        // The page is cleared only after its selections were read into parameters.
                        MillingMachinePage.MillingMachinePresenter.ClearFields();

                        MillingMachinePage.MakeFocusForWatermark();
                        break;

                    case Machine.MachineType.TurnMilling:
                    case Machine.MachineType.Lathe:
                        LatheMachinePage.LatheMachinePresenter.EnableErrorValidation();

                        // All four lathe choices must be made, or the add is aborted.
                        if (LatheMachinePage.LatheMachinePresenter.DriveUnitsPresenter == null ||
                            LatheMachinePage.LatheMachinePresenter.AxisYPresenter == null ||
                            LatheMachinePage.LatheMachinePresenter.CounterSpindlePresenter == null ||
                            LatheMachinePage.LatheMachinePresenter.RevolversInstalledPresenter == null)
                        {
                            return;
                        }

                        CurrentMachine.MachineParameterList.Add(
                            new Machine.MachineParameter(PublicConstants.AMOCRMLATHEDRIVEUNITSFIELD, LatheMachinePage.CbLatheDriveUnits.SelectedItem));
                        CurrentMachine.MachineParameterList.Add(
                            new Machine.MachineParameter(PublicConstants.AMOCRMLATHEYAXISFIELD, LatheMachinePage.CbLatheYAxis.SelectedItem));
                        // The counter-spindle value is read from Cbtest.
                        CurrentMachine.MachineParameterList.Add(
                            new Machine.MachineParameter(PublicConstants.AMOCRMLATHECOUNTERSPINDLEFIELD, LatheMachinePage.Cbtest.SelectedItem));
                        CurrentMachine.MachineParameterList.Add(
                            new Machine.MachineParameter(PublicConstants.AMOCRMLATHEREVOLVERSINSTALLEDFIELD, LatheMachinePage.CbLatheRevolversInstalled.SelectedItem));

                        LatheMachinePage.LatheMachinePresenter.ClearFields();

                        LatheMachinePage.MakeFocusForWatermark();
                        break;

                    case Machine.MachineType.Robot:
                        RobotMachinePage.RobotMachinePresenter.EnableErrorValidation();

                        // All four robot choices must be made, or the add is aborted.
                        if (RobotMachinePage.RobotMachinePresenter.RTKTaskPresenter == null ||
                            RobotMachinePage.RobotMachinePresenter.LinearAxisPresenter == null ||
                            RobotMachinePage.RobotMachinePresenter.RobotAdditionalAxis1Presenter == null ||
                            RobotMachinePage.RobotMachinePresenter.RobotAdditionalAxis2Presenter == null)
                        {
                            return;
                        }

                        CurrentMachine.MachineParameterList.Add(
                            new Machine.MachineParameter(PublicConstants.AMOCRMROBOTRTKTASKFIELD, RobotMachinePage.CbRobotRTKTask.SelectedItem));
                        CurrentMachine.MachineParameterList.Add(
                            new Machine.MachineParameter(PublicConstants.AMOCRMROBOTADDITIONALAXIS1FIELD, RobotMachinePage.CbRobotAdditionalAxis1.SelectedItem));
                        CurrentMachine.MachineParameterList.Add(
                            new Machine.MachineParameter(PublicConstants.AMOCRMROBOTADDITIONALAXIS2FIELD, RobotMachinePage.CbRobotAdditionalAxis2.SelectedItem));
                        CurrentMachine.MachineParameterList.Add(
                            new Machine.MachineParameter(PublicConstants.AMOCRMROBOTLINEARAXISFIELD, RobotMachinePage.CbRobotLinearAxis.SelectedItem));

                        RobotMachinePage.RobotMachinePresenter.ClearFields();

                        RobotMachinePage.MakeFocusForWatermark();
                        break;

                    // Other adds no parameters, so such a machine is listed with an empty
                    // parameter list.
                    default:
                        break;
                }
                
                // The clone is what gets listed, because CurrentMachine is cleared right after for
                // the next entry.
                PostprocessorRequestPresenter.MachineList.Add((Machine)CurrentMachine.Clone());

                MachineListGrid.Items.Refresh();

                CurrentMachine.ClearFields();
                // Focus ends on TbCncMachine, the second call.
                CbMachineType.Focus();
                TbCncMachine.Focus();
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked button to its DataGridRow and removes that
        /// row's Machine from MachineList. The loop keeps climbing after a match, since it has no
        /// break.
        /// </summary>
        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            for (Visual visual = sender as Visual; visual != null; visual = VisualTreeHelper.GetParent(visual) as Visual)
            {
                DataGridRow datarow = visual as DataGridRow;

                if (datarow != null)
                {
                    var param = (Machine)datarow.Item;
                    PostprocessorRequestPresenter.MachineList.Remove(param);
                    MachineListGrid.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// Stops with a message when no machine was added, then checks the reply email. An invalid
        /// email aborts silently, unless IsCAMDomain holds and the user confirms the address.
        /// </summary>
        private async void SendMachineRequest_Click(object sender, RoutedEventArgs e)
        {
            Logger.Log("SendMachineRequest_Click", LogMessageLevel.Info);

            // Turns on error display before any check, so invalid fields are marked even when
            // sending stops early.
            PostprocessorRequestPresenter.EnableErrorValidation();

            if (PostprocessorRequestPresenter.MachineList.Count == 0)
            {
                await App.ShowMetroMessageBox(Strings.MsgCheckInformation, Strings.MsgCheckAttachedMachineList, MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, Strings.DialogAffermative);
                return;
            }

            if (PostprocessorRequestPresenter.PostprocessorRequest.IsValidEmail() == false)
            {
                // Focus moves to the main window's email box before any dialog, so the user lands
                // on the field to change.
                MainWindow.TbEmail.Focus();

                // Only an address in this domain can be confirmed and sent despite failing
                // IsValidEmail; choosing the negative button cancels.
                if (PostprocessorRequestPresenter.PostprocessorRequest.IsCAMDomain())
                {
                    if (await App.ShowMetroMessageBox(Strings.MsgCheckInformation, Strings.MsgcCheckReplyToEmail + " " + PostprocessorRequestPresenter.Email + ". " + Strings.MsgIsCorrect,
                            MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, Strings.BtnYesSend, Strings.BtnNoChange) == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Affirmative)
                    {
                        //Все коректно, можно отправлять данные
                    }
                    else
                    {
                        //Отменить отправку
                        return;
                    }
                }

                else
                {
                    return;
                }
            }

            try
            {
                // SendRequest is passed as a delegate; an exception it raises surfaces through
                // this await and its message is shown in an error dialog.
                await App.RunLongTaskShowDialog(PostprocessorRequestPresenter.PostprocessorRequest.SendRequest, Strings.DialogSendHeader, Strings.DialogSendContent);
            }
            catch (Exception ex)
            {
                await App.ShowMetroMessageBox(Strings.DialogErrorHeader, ex.Message, MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, Strings.DialogAffermative);
            }
        }

        private void MachineListGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // RowIndex is one-based: the row at index 0 shows 1, the next 2.
            if (e.Row.Item != null && e.Row.Item is Machine)
            {
                ((Machine)e.Row.Item).RowIndex = e.Row.GetIndex() + 1;
            }
        }

        #endregion
    }
}
