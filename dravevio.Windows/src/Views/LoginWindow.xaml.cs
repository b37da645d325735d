/*
 * Code-behind for a login dialog whose data context is the UserLoginViewModel passed to the
 * constructor. Password edits are copied into the view model. Submit awaits the view model's login
 * and closes the dialog with a true result only on success, while Cancel closes it with false.
 * Enter in the email box moves focus onward, and Enter in the password box submits.
 */
namespace dravevio.Windows.Views
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using dravevio.Windows.ViewModels;

    /// <summary>
    /// Interaction logic for LoginWindow.xaml.
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Yields null if DataContext is later replaced by something other than a
        /// UserLoginViewModel.
        /// </summary>
        private UserLoginViewModel ViewModel => this.DataContext as UserLoginViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginWindow"/> class.
        /// </summary>
        public LoginWindow(UserLoginViewModel viewModel)
        {
            this.DataContext = viewModel;

            this.InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (sender.Equals(this.LoginPasswordBox))
            {
                // Copy hands the view model its own SecureString, separate from the one the
                // control keeps changing.
                this.ViewModel.SecurePassword = this.LoginPasswordBox.SecurePassword.Copy();
            }
        }

        private async void SubmitButton_Click(object sender, RoutedEventArgs e)
        {
            // ConfigureAwait(true) resumes on the UI thread, which setting DialogResult and
            // calling Close require.
            var result = await this.ViewModel.Submit().ConfigureAwait(true);

            if (result == UserLoginViewModel.LoginResult.Success)
            {
                // On any other result the window stays open so the user can retry.
                this.DialogResult = true;
                this.Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult throws InvalidOperationException when the window was not
                // opened with ShowDialog, and the finally block still closes it.
                this.DialogResult = false;
            }
            catch (InvalidOperationException)
            {
            }
            finally
            {
                this.Close();
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove throws unless the left button is down, hence the check.
                this.DragMove();
            }
        }

        private void EmailTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var element = sender as FrameworkElement;
                if (element != null)
                {
                    var tr = new TraversalRequest(FocusNavigationDirection.Next);
                    element.MoveFocus(tr);
                }

                e.Handled = true;
            }
        }

        private void LoginPasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Reuses the button handler, so Enter follows the same submit-and-close path as a
                // click.
                this.SubmitButton_Click(sender, new RoutedEventArgs());
                e.Handled = true;
            }
        }
    }
}
