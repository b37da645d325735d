namespace dravevio.Windows.Views
{
    using System.ComponentModel;
    using System.Windows;
    using dravevio.Windows.ViewModels;
    using Microsoft.Extensions.DependencyInjection;

    /// <summary>
    /// Shows the live session of the handler that receives data. The main window shows this one
    /// window again, so closing only hides it.
    /// </summary>
    public partial class TelemetryHUD : Window
    {
        public TelemetryHUD()
        {
            this.DataContext = App.Current.Services.GetRequiredService<HandlerStatusViewModel>();
            this.InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
    }
}
