using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SendSupportMessage.Model.Presenters;
using EnumPresenters = SendSupportMessage.Model.Presenters.EnumPresenters;

namespace SendSupportMessage.View.ChildPages
{
    /// <summary>
    /// Логика взаимодействия для MillingMachine.xaml
    /// </summary>
    public partial class MillingMachine : Page
    {

        /// <summary>
        /// Names cannot start with a digit, so each value has a leading underscore, e.g. _25 and
        /// _4_3plus1. The order of the values is the order in the drop-down list.
        /// </summary>
        public enum MillingAxes { _25, _3, _4, _4_3plus1, _5, _5_3plus2, _6 };

        /// <summary>
        /// Page for milling machine options, bound through MillingMachinePresenter.
        /// </summary>
        public MillingMachinePresenter MillingMachinePresenter = new MillingMachinePresenter();

        public MillingMachine()
        {
            InitializeComponent();

            CbMillingAxesCount.ItemsSource = LoadMillingAxesCount();

            DataContext = MillingMachinePresenter;
        }

        /// <summary>
        /// Загрузка выпадающего спика с опциями "количество осей"
        /// </summary>
        private IEnumerable<EnumPresenters.MillingAxesPresenter> LoadMillingAxesCount()
        {
            List<EnumPresenters.MillingAxesPresenter> millingAxesCountList = new List<EnumPresenters.MillingAxesPresenter>();
            // If building the list fails, App.ExceptError handles the error and an empty or
            // partial list is returned.
            App.ExceptError(() =>
            {
                foreach (var millingAx in Enum.GetValues(typeof(MillingAxes)).Cast<MillingAxes>().ToList())
                {
                    millingAxesCountList.Add(new EnumPresenters.MillingAxesPresenter(millingAx));
                }
            });
            return millingAxesCountList;
        }      

        /// <summary>
        /// Метод дает фокус какому-то из комбобоксов, чтобы пропали водяные знаки.
        /// Комбобоксов много, какой именно будет в фокусе, значения не имеет.
        /// </summary>
        public void MakeFocusForWatermark()
        {
            CbMillingAxesCount.Focus();
        }
    }
}
