/*
 * Dialog for registering a new user. It keeps an AddUserViewModel assigned in XAML or creates one.
 * On a click it hands both password boxes to the view model, then confirms and closes if
 * registration succeeded.
 */
using System.Windows;
using System.Windows.Controls;
using MetaTracker.ViewModel;

namespace MetaTracker.View {
    /// <summary>
    /// Interaction logic for AddUserWindow.xaml
    /// </summary>
    public partial class AddUserWindow : Window {
        public AddUserWindow() {
            InitializeComponent();

            if ((this.DataContext == null) || !(this.DataContext is AddUserViewModel)) {
                this.DataContext = new AddUserViewModel();
            }

            RegisterButton.Click += new RoutedEventHandler(RegisterButton_Click);

        }

        void RegisterButton_Click(object sender, RoutedEventArgs e) {
            // The passwords are passed as SecureStrings straight from the two boxes, not through
            // binding. If Register returns false the window stays open and shows nothing here.
            var registered = (this.DataContext as AddUserViewModel).Register(PasswordBox1.SecurePassword, PasswordBox2.SecurePassword);

            if (registered) {
                MessageBox.Show(string.Format("User {0} has been registered", (this.DataContext as AddUserViewModel).NewUserName), "Success!", MessageBoxButton.OK);
                this.Close();
            }
        }
    }
}
