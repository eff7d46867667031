/*
 * Code-behind that gives this control a WeightServiceViewModel when the XAML supplied none, and
 * has a handler that asks that view model to load its data.
 */
using System.Windows;
using System.Windows.Controls;
using MetaTracker.ViewModel;

namespace MetaTracker.View {
    /// <summary>
    /// Interaction logic for WeightServiceView.xaml
    /// </summary>
    public partial class WeightServiceView : UserControl {
        public WeightServiceView() {
            InitializeComponent();

            if ((this.DataContext == null) || !(this.DataContext is WeightServiceViewModel)) {
                this.DataContext = new WeightServiceViewModel();
            }
        }

        private void WeightServiceView_Loaded(object sender, RoutedEventArgs e) {
            // Does nothing unless the context is a WeightServiceViewModel. With any other context,
            // no data is loaded.
            if ((this.DataContext != null) && (this.DataContext is WeightServiceViewModel)) (this.DataContext as WeightServiceViewModel).InitializeData();
        }
    }
}
