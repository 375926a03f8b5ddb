/*
 * Measures how wide a text would render in a WPF control. Each method builds FormattedText from
 * the control's font family, style, weight, stretch and size, using the current culture and
 * left-to-right flow. All three methods are marked obsolete, and each returns 0 when measuring
 * throws, for example on a null text, content or selection.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace LicenseManagerGUI.Helpers
{
	internal class ViewElementSizeHelper
	{
		[Obsolete]
		public static double GetTextBlockRealWidth(TextBlock textBlock)
		{
			var res = 0d;
			try
			{
				// Display formatting mode uses GDI-compatible metrics. The combo box variant uses
				// Ideal, so the same text can measure slightly differently there.
				var formattedText = new FormattedText(
					textBlock.Text,
					System.Globalization.CultureInfo.CurrentCulture,
					System.Windows.FlowDirection.LeftToRight,
					new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
					textBlock.FontSize,
					System.Windows.Media.Brushes.Black,
					new NumberSubstitution(),
					TextFormattingMode.Display);
				res = formattedText.Width;
			}
			catch (Exception)
			{
			}

			return res;
		}

		[Obsolete]
		public static double GetButtonRealWidth(Button button)
		{
			var res = 0d;
			try
			{
				var formattedText = new FormattedText(
					button.Content.ToString(),
					System.Globalization.CultureInfo.CurrentCulture,
					System.Windows.FlowDirection.LeftToRight,
					new Typeface(button.FontFamily, button.FontStyle, button.FontWeight, button.FontStretch),
					button.FontSize,
					System.Windows.Media.Brushes.Black,
					new NumberSubstitution(),
					TextFormattingMode.Display);
				res = formattedText.Width;
			}
			catch (Exception)
			{
			}

			return res;
		}

		/// <summary>
		/// Measures the Name of the selected item. Any selection that is not a PersonDTO throws on
		/// the cast and gives 0.
		/// </summary>
		[Obsolete]
		public static double GetComboboxReadWidth(ComboBox comboBox)
		{
			var res = 0d;
			try
			{
				var formattedText = new FormattedText(
					((LicenseManagerLib.Controller.ApiConnector.Client_v2.PersonDTO)comboBox.SelectedItem).Name,
					System.Globalization.CultureInfo.CurrentCulture,
					System.Windows.FlowDirection.LeftToRight,
					new Typeface(comboBox.FontFamily, comboBox.FontStyle, comboBox.FontWeight, comboBox.FontStretch),
					comboBox.FontSize,
					System.Windows.Media.Brushes.Black,
					new NumberSubstitution(),
					TextFormattingMode.Ideal);
				res = formattedText.Width;
			}
			catch (Exception)
			{
			}

			return res;
		}
	}
}
