namespace dravevio.Windows.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LiveView.xaml.
    /// </summary>
    public partial class LiveView : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LiveView"/> class.
        /// </summary>
        public LiveView() => this.InitializeComponent();
    }
}
