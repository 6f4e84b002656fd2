using System.Windows;

namespace Shell
{
    /// <summary>
    /// The main window: the sessions tab beside the player.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
