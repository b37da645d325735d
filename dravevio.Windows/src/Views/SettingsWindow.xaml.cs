namespace dravevio.Windows.Views
{
    using System.Linq;
    using System.Windows;
    using dravevio.Windows.ViewModels;
    using Microsoft.Extensions.DependencyInjection;

    /// <summary>
    /// Edits a fresh copy of the settings; Save stores it and closes with DialogResult true, so the
    /// main window copies it into the running client. Cancel closes with false.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            var settings = App.Current.Services.GetRequiredService<SettingsViewModel>();
            // Platform and input device stay locked here too while the handlers run.
            settings.CanEdit = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault()?.Settings.CanEdit ?? true;
            this.DataContext = settings;
            this.InitializeComponent();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SettingsViewModel)?.Save.Execute(null);
            this.DialogResult = true;
        }
    }
}
