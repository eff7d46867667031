/*
 * Main window. It always replaces any XAML-assigned data context with a new MainViewModel, and its
 * Loaded handler does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using MetaTracker.ViewModel;

namespace MetaTracker.View  {
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window {
        public MainView() {
            InitializeComponent();
            this.DataContext = new MainViewModel();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
        }
    }
}
