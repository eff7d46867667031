/*
 * Code-behind that gives this control an ExerciseServiceViewModel when the XAML supplied none, and
 * has a handler that asks that view model to load its data.
 */
using System.Windows;
using System.Windows.Controls;
using MetaTracker.ViewModel;

namespace MetaTracker.View {
    /// <summary>
    /// Interaction logic for ExerciseServiceView.xaml
    /// </summary>
    public partial class ExerciseServiceView : UserControl {
        public ExerciseServiceView() {
            InitializeComponent();

            if ((this.DataContext == null) || !(this.DataContext is ExerciseServiceViewModel)) {
                this.DataContext = new ExerciseServiceViewModel();
            }
        }

        private void ExerciseServiceView_Loaded(object sender, RoutedEventArgs e) {
            // Does nothing unless the context is an ExerciseServiceViewModel. With any other
            // context, no data is loaded.
            if ((this.DataContext != null) && (this.DataContext is ExerciseServiceViewModel)) (this.DataContext as ExerciseServiceViewModel).InitializeData();
        }
    }
}
