using System.Windows;
using System.Windows.Controls;
using MetaTracker.ViewModel;

namespace MetaTracker.View {
    /// <summary>
    /// Interaction logic for UserSelectionTabView.xaml
    /// </summary>
    public partial class UserSelectionTabView : UserControl {
        public UserSelectionTabView() {
            InitializeComponent();

            if ((this.DataContext == null) || !(this.DataContext is UserSelectionTabViewModel)) {
                this.DataContext = new UserSelectionTabViewModel();
            }
        }

        /// <summary>
        /// A SecureString can't be bound, so each change hands the box's copy to the view model.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e) {
            (this.DataContext as UserSelectionTabViewModel).Password = PasswordBox.SecurePassword;
        }
    }
}
