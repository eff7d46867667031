/*
 * Code-behind for a dialog window. When the XAML supplies no RegisterWithingsViewModel, it creates
 * one and closes the window as soon as that view model raises RequestClose.
 */
using System.Windows;
using MetaTracker.ViewModel;

namespace MetaTracker.View {
    /// <summary>
    /// Interaction logic for RegisterWithingsView.xaml
    /// </summary>
    public partial class RegisterWithingsView : Window {
        public RegisterWithingsView() {
            InitializeComponent();

            if ((this.DataContext == null) || !(this.DataContext is RegisterWithingsViewModel)) {
                var viewModel = new RegisterWithingsViewModel();
                viewModel.RequestClose += (sender, args) => this.Close();
                this.DataContext = viewModel;
            }
        }
    }
}
