/*
 * Fills the lathe options page's four comboboxes with one presenter item per enum value and binds
 * the page to a LatheMachinePresenter. The constructor calls the four Load methods once each after
 * InitializeComponent, then sets DataContext. Three lists come from UnitInstalled and one from the
 * nested RevolversInstalled enum. The remaining handlers open dropdowns on mouse or focus events,
 * and MakeFocusForWatermark moves focus across the comboboxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static SendSupportMessage.Model.Machine;
using SendSupportMessage.Model.Presenters;
using EnumPresenters = SendSupportMessage.Model.Presenters.EnumPresenters;

namespace SendSupportMessage.View.ChildPages
{
    /// <summary>
    /// Логика взаимодействия для LatheMachine.xaml
    /// </summary>
    public partial class LatheMachine : Page
    {
        /// <summary>
        /// Created with the page and exposed as a public field; the constructor makes this same
        /// instance the DataContext, so bindings in the markup resolve against it.
        /// </summary>
        public LatheMachinePresenter LatheMachinePresenter = new LatheMachinePresenter();

        public LatheMachine()
        {
            InitializeComponent();

            // Each Load call builds a new list, so the three UnitInstalled-based comboboxes get
            // separate presenter objects even though they hold the same values.
            CbLatheDriveUnits.ItemsSource = LoadDriveUnitsItems();
            CbLatheYAxis.ItemsSource      = LoadAxisYItems();
            Cbtest.ItemsSource            = LoadCounterSpindleItems();
            CbLatheRevolversInstalled.ItemsSource = LoadRevolversInstalledItems();

            // Set last; the comboboxes' item lists are assigned directly in code above and are not
            // taken from this presenter.
            DataContext = LatheMachinePresenter;
        }

        /// <summary>
        /// Enum.GetValues returns members in ascending order of value, so the revolver combobox
        /// lists One first, then Two.
        /// </summary>
        public enum RevolversInstalled { One, Two }

        /// <summary>
        ///     загрузка выпадающего списка с опциями "Привод суппорта"
        /// </summary>
        private IEnumerable<EnumPresenters.UnitInstalledPresenter> LoadDriveUnitsItems()
        {
            // The list is declared outside the lambda so the ExceptError callback fills it and the
            // method returns that same instance, holding whatever items were added.
            List<EnumPresenters.UnitInstalledPresenter> loadDriveUnitsItemsInstalledList = new List<EnumPresenters.UnitInstalledPresenter>();
            App.ExceptError(() =>
            {
                // One presenter per UnitInstalled value, in ascending numeric order;
                // LoadAxisYItems and LoadCounterSpindleItems repeat this loop.
                foreach (UnitInstalled item in Enum.GetValues(typeof(UnitInstalled)).Cast<UnitInstalled>().ToList())
                {
                    loadDriveUnitsItemsInstalledList.Add(new EnumPresenters.UnitInstalledPresenter(item));
                }
            });
            return loadDriveUnitsItemsInstalledList;
        }

        /// <summary>
        ///     загрузка выпадающего списка с опциями "Ось y"
        /// </summary>
        private IEnumerable<EnumPresenters.UnitInstalledPresenter> LoadAxisYItems()
        {
            List<EnumPresenters.UnitInstalledPresenter> loadAxisYItemsInstalledList = new List<EnumPresenters.UnitInstalledPresenter>();
            App.ExceptError(() =>
            {
                foreach (UnitInstalled item in Enum.GetValues(typeof(UnitInstalled)).Cast<UnitInstalled>().ToList())
                {
                    loadAxisYItemsInstalledList.Add(new EnumPresenters.UnitInstalledPresenter(item));
                }
            });
            return loadAxisYItemsInstalledList;
        }

        /// <summary>
        ///     загрузка выпадающего списка с опциями "Противошпиндель"
        /// </summary>
        private IEnumerable<EnumPresenters.UnitInstalledPresenter> LoadCounterSpindleItems()
        {
            List<EnumPresenters.UnitInstalledPresenter> loadCounterSpindleItemsInstalledList = new List<EnumPresenters.UnitInstalledPresenter>();
            App.ExceptError(() =>
            {
                foreach (UnitInstalled item in Enum.GetValues(typeof(UnitInstalled)).Cast<UnitInstalled>().ToList())
                {
                    loadCounterSpindleItemsInstalledList.Add(
                        new EnumPresenters.UnitInstalledPresenter(item)
                    );
                }
            });
            return loadCounterSpindleItemsInstalledList;
        }

        /// <summary>
        ///     загрузка выпадающего списка с опциями "Количество револьверов"
        /// </summary>
        private IEnumerable<EnumPresenters.RevolversInstalledPresenter> LoadRevolversInstalledItems()
        {
            List<EnumPresenters.RevolversInstalledPresenter> revolversInstalledList = new List<EnumPresenters.RevolversInstalledPresenter>();
            App.ExceptError(() =>
            {
                // Same pattern as the UnitInstalled loaders, but over the nested
                // RevolversInstalled enum, which gives two items.
                foreach (var item in Enum.GetValues(typeof(RevolversInstalled)).Cast<RevolversInstalled>().ToList())
                {
                    revolversInstalledList.Add(new EnumPresenters.RevolversInstalledPresenter(item));
                }
            });
            return revolversInstalledList;
        }

        /// <summary>
        /// Метод дает фокус какому-то из комбобоксов, чтобы пропали водяные знаки.
        /// Комбобоксов много, какой именно будет в фокусе, значения не имеет.
        /// </summary>
        public void MakeFocusForWatermark()
        {
            // Each successful Focus call moves keyboard focus, so after the four calls the last
            // combobox able to take focus keeps it.
            CbLatheDriveUnits.Focus();
            CbLatheYAxis.Focus();
            Cbtest.Focus();
            CbLatheRevolversInstalled.Focus();
        }

        private void CbLatheDriveUnitsOnMouseDown(object sender, RoutedEventArgs e)
        {            
            // Opens the list as soon as the mouse goes down, without waiting for a click on the
            // toggle part.
            CbLatheDriveUnits.IsDropDownOpen = true;
        }

        private void CbLatheYAxis_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The Y-axis combobox opens its list from four events: left-button preview, mouse
            // down, logical focus and keyboard focus. Setting IsDropDownOpen to true while it is
            // already open leaves it open.
            CbLatheYAxis.IsDropDownOpen = true;
        }

        private void CbLatheYAxis_GotFocus(object sender, RoutedEventArgs e)
        {
            CbLatheYAxis.IsDropDownOpen = true;
        }

        private void CbLatheYAxis_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CbLatheYAxis.IsDropDownOpen = true;
        }

        private void CbLatheYAxis_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            CbLatheYAxis.IsDropDownOpen = true;
        }
    }
}
