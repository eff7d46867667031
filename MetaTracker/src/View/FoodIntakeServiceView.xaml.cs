/*
 * Control for the food intake service. It uses a FoodIntakeServiceViewModel, creating one if XAML
 * did not supply one, loads its data when the control is loaded, and opens hyperlinks outside the
 * application.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using MetaTracker.ViewModel;

namespace MetaTracker.View {
    /// <summary>
    /// Interaction logic for FoodIntakeServiceView.xaml
    /// </summary>
    public partial class FoodIntakeServiceView : UserControl {
        public FoodIntakeServiceView() {
            InitializeComponent();

            if ((this.DataContext == null) || !(this.DataContext is FoodIntakeServiceViewModel)) {
                this.DataContext = new FoodIntakeServiceViewModel();
            }
        }

        private void FoodIntakeServiceView_Loaded(object sender, RoutedEventArgs e) {
            // Data loading waits for Loaded rather than the constructor. It runs on every Loaded
            // event, which WPF can raise more than once if the control is re-added to the tree.
            if ((this.DataContext != null) && (this.DataContext is FoodIntakeServiceViewModel)) (this.DataContext as FoodIntakeServiceViewModel).InitializeData();            
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
            // Starting a process from the URL lets the shell open it with the default handler.
            // Marking the event handled stops the Hyperlink from navigating on its own.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
