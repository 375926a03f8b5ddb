/*
 * Code-behind for a page with no options of its own; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using SendSupportMessage.Controller;

namespace SendSupportMessage.View.ChildPages
{
    /// <summary>
    /// Логика взаимодействия для OtherMachine.xaml
    /// </summary>
    public partial class OtherMachine : Page
    {
        
        public OtherMachine()
        {
            InitializeComponent();
        }

    }
}
