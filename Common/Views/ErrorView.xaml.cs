using System.Windows;

namespace Common.Views
{
    /// <summary>
    /// Shows an error with its title and the action the user may take.
    /// </summary>
    public partial class ErrorView : Window
    {
        public ErrorView()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
