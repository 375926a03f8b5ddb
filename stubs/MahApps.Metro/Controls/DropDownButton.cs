// Stand-in for MahApps.Metro's DropDownButton: a button that raises Click and then opens its items
// as a menu below itself, each item in a MenuItem styled by ItemContainerStyle.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MahApps.Metro.Controls
{
    public class DropDownButton : Button
    {
        public IEnumerable ItemsSource { get; set; }
        public Style ItemContainerStyle { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            new ContextMenu
            {
                ItemsSource = ItemsSource, ItemContainerStyle = ItemContainerStyle,
                PlacementTarget = this, Placement = PlacementMode.Bottom, IsOpen = true
            };
        }
    }
}
