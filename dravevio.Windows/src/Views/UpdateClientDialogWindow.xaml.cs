namespace dravevio.Windows.Views
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;

    /// <summary>
    /// Offers the newer client. The main window shows this one dialog again at each check and is
    /// disabled meanwhile, so closing only hides the dialog and enables its owner again.
    /// </summary>
    public partial class UpdateClientDialogWindow : Window
    {
        public UpdateClientDialogWindow()
        {
            this.InitializeComponent();
        }

        public string UpdateDownloadUrl { get; set; }

        private string _latestVersionNumber;
        public string LatestVersionNumber
        {
            get => _latestVersionNumber;
            set
            {
                _latestVersionNumber = value;
                this.LatestVersionText.Text = $"Version {value} of the dravevio client is available.";
            }
        }

        private void DownloadLink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo { FileName = this.UpdateDownloadUrl, UseShellExecute = true });
            this.Close();
        }

        private void LaterButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
            if (this.Owner != null)
            {
                this.Owner.IsEnabled = true;
            }
        }
    }
}
