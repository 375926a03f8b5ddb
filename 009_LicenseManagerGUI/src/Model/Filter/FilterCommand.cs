/*
 * Menu command that passes an empty string to the filter callback each time it runs. It can
 * execute only when a callback was supplied, and it never raises CanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace LicenseManagerGUI.Model.Filter
{
	public class FilterCommand : ICommand
	{
		private FilterMenuItem.FilterCallBack fCallBack;
		public event EventHandler CanExecuteChanged;

		public FilterCommand(FilterMenuItem.FilterCallBack callBack)
		{
			fCallBack = callBack;
		}

		public bool CanExecute(object parameter)
		{
			return fCallBack != null;
		}

		public void Execute(object parameter)
		{
			fCallBack("");
		}
	}
}
