/*
 * Hosts an embedded browser for FatSecret registration and steers it from its view model. The
 * constructor makes sure the DataContext is a RegisterFatSecretViewModel, then listens for its
 * property changes. When the window loads, it asks the view model for a request token. Each change
 * to URL then navigates the browser.
 */
using System;

using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
namespace MetaTracker.View
{
    /// <summary>
    /// Interaction logic for RegisterFatSecretView.xaml
    /// </summary>
    public partial class RegisterFatSecretView : Window
    {
        public RegisterFatSecretView()
        {
            InitializeComponent();

            // Replaces any DataContext of another type, so the later casts to
            // RegisterFatSecretViewModel always succeed.
            if ((this.DataContext == null) || !(this.DataContext is ViewModel.RegisterFatSecretViewModel))
            {
                ViewModel.RegisterFatSecretViewModel viewModel = new ViewModel.RegisterFatSecretViewModel();
                // Only a view model created here gets this close handler; a view model supplied
                // through XAML is not wired to close the window.
                viewModel.RequestClose += new EventHandler<GUILib.DialogResultsEventArgs>((sender, args) => this.Close());
                this.DataContext = viewModel;
            }

            (this.DataContext as ViewModel.RegisterFatSecretViewModel).PropertyChanged += new PropertyChangedEventHandler(RegisterFatSecretView_PropertyChanged);
        }

        void RegisterFatSecretView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every other property change is ignored.
            if (e.PropertyName == "URL")
            {
                // The string is parsed as an absolute Uri, so a malformed URL throws here.
                FatSecretBrowser.Source = new Uri((this.DataContext as ViewModel.RegisterFatSecretViewModel).URL);
            }
        }

        /// <summary>
        /// Runs after the window and browser exist, so the URL change caused by RequestToken can be
        /// shown.
        /// </summary>
        private void FatSecretRegistrationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ViewModel.RegisterFatSecretViewModel).RequestToken();
        }

    }
}
