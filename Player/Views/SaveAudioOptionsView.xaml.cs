/*
 * A window that shows the audio folder kept by an IStorageService and lets the user choose a new
 * folder with a folder browser, open the folder with the shell, close the window, or drag it with
 * the left button.
 */
using System.Windows;
using Common.Interfaces;
using System.Windows.Input;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;


namespace Player.Views
{
	/// <summary>
	/// Interaction logic for SaveAudioOptionsView.xaml
	/// </summary>
	public partial class SaveAudioOptionsView : Window
	{
		private IStorageService storage;

		public SaveAudioOptionsView(IStorageService ref_storage)
		{
			InitializeComponent();
			this.storage = ref_storage;
			// Runs after InitializeComponent because it writes to the DirectoryPath element.
			this.SetAudioPath();
		}

		//the button clicks
		private void Button_OpenFolderDialog(object sender, RoutedEventArgs e)
		{
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                folderBrowserDialog.Description = "Select File Location: ";
                folderBrowserDialog.SelectedPath = this.storage.GetAudioPath();
                folderBrowserDialog.ShowDialog();

                // The dialog result is not checked: on cancel SelectedPath still holds the preset
                // current path, which is stored again, and the label is refreshed.
                if (!string.IsNullOrWhiteSpace(folderBrowserDialog.SelectedPath))
                {
                    this.storage.SetAudioPath(folderBrowserDialog.SelectedPath);
                    this.SetAudioPath();
                }
            }
		}

		private void Button_OpenFolder(object sender, RoutedEventArgs e)
		{
			// Passing a directory path to Process.Start opens it in the shell.
			Process.Start(this.storage.GetAudioPath());
		}

		private void Button_Close(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void SetAudioPath()
		{
			this.DirectoryPath.Text = ": " + this.storage.GetAudioPath();
		}

		private void SaveAudioOptions_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove needs the left button down, so only left presses on the window move it, and
			// the event is then marked handled.
			if (sender is SaveAudioOptionsView)
			{
				if (e.ChangedButton == MouseButton.Left)
				{
					DragMove();
					e.Handled = true;
				}
			}
		}
	}
}
