/*
 * The DataContext is set before InitializeComponent, so bindings resolve against the view model as
 * the XAML loads.
 */
using System.Windows;
using System.Windows.Controls;
using ParameterSelection.ViewModels;


namespace ParameterSelection.Views
{
    /// <summary>
    /// Interaction logic for SessionsView.xaml
    /// </summary>
    public partial class SessionsView : UserControl
    {
        public SessionsView(SessionsViewModel pvm)
        {
            this.DataContext = pvm;
            InitializeComponent();
        }
    }
}
