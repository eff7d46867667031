/*
 * Window that hosts a browser for account authorization. The view model drives it: setting its URL
 * property navigates the browser, and raising RequestClose closes the window. The token request
 * starts once the window has loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MetaTracker.ViewModel;

namespace MetaTracker.View {
    /// <summary>
    /// Interaction logic for RegisterFitbitView.xaml
    /// </summary>
    public partial class RegisterFitbitView : Window {
        public RegisterFitbitView() {
            InitializeComponent();
            
            if ((this.DataContext == null) || !(this.DataContext is RegisterFitbitViewModel)) {
                var viewModel = new RegisterFitbitViewModel();
                // The close subscription is made only for a view model created here. One assigned
                // in XAML is not wired to close the window.
                viewModel.RequestClose += (sender, args) => this.Close();
                this.DataContext = viewModel;
            }

            // attach a trigger when the URL is populated on the ViewModel
            (this.DataContext as RegisterFitbitViewModel).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(RegisterFitbitView_PropertyChanged);
            
        }

        void RegisterFitbitView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == "URL") {
                // new Uri throws UriFormatException if the URL string is relative or malformed.
                FitbitBrowser.Source = new Uri((this.DataContext as RegisterFitbitViewModel).URL);
            }
        }

        /// <summary>
        /// Requesting the token only after loading ensures the browser and the PropertyChanged
        /// handler exist when the URL arrives.
        /// </summary>
        private void FitbitRegistrationWindow_Loaded(object sender, RoutedEventArgs e) {
            (this.DataContext as RegisterFitbitViewModel).RequestToken();
        }
    }
}
