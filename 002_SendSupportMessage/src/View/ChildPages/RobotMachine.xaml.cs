using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using SendSupportMessage.Model.Presenters;
using SendSupportMessage.Model.Presenters.EnumPresenters;
using static SendSupportMessage.Model.Machine;

namespace SendSupportMessage.View.ChildPages
{
    /// <summary>
    /// Page for robot cell options; the combo boxes are filled from enums and bound through
    /// RobotMachinePresenter.
    /// </summary>
    public partial class RobotMachine : Page
    {
        /// <summary>
        /// The task of the robot cell. The order of the values is the order of their descriptions
        /// in RTKTaskPresenter.
        /// </summary>
        public enum RTKTask { Milling, Cutting, Polishing, Welding, Cladding, HeatTreatment, JetCutting, Painting, KnifeCutting, SawCutting }

        /// <summary>
        /// An additional axis of the robot cell, in the order of its descriptions in
        /// RobotAdditionalAxisPresenter.
        /// </summary>
        public enum RobotAdditionalAxis { Positioner1Axis, Positioner2Axes, StaticTable, CommentAboutRTK, Empty }

        public RobotMachinePresenter RobotMachinePresenter = new RobotMachinePresenter();

        public RobotMachine()
        {
            InitializeComponent();

            CbRobotRTKTask.ItemsSource = Enum.GetValues(typeof(RTKTask)).Cast<RTKTask>().Select(x => new RTKTaskPresenter(x)).ToList();
            CbRobotLinearAxis.ItemsSource = Enum.GetValues(typeof(UnitInstalled)).Cast<UnitInstalled>().Select(x => new UnitInstalledPresenter(x)).ToList();
            CbRobotAdditionalAxis1.ItemsSource = LoadRobotAdditionalAxisItems();
            CbRobotAdditionalAxis2.ItemsSource = LoadRobotAdditionalAxisItems();

            DataContext = RobotMachinePresenter;
        }

        private List<RobotAdditionalAxisPresenter> LoadRobotAdditionalAxisItems()
        {
            return Enum.GetValues(typeof(RobotAdditionalAxis)).Cast<RobotAdditionalAxis>().Select(x => new RobotAdditionalAxisPresenter(x)).ToList();
        }

        /// <summary>
        /// Gives the combo boxes focus so that their watermarks go.
        /// </summary>
        public void MakeFocusForWatermark()
        {
            CbRobotRTKTask.Focus();
            CbRobotLinearAxis.Focus();
            CbRobotAdditionalAxis1.Focus();
            CbRobotAdditionalAxis2.Focus();
        }
    }
}
