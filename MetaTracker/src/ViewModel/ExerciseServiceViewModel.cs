/*
 * Presents the tracker's exercise data and fetches it from whichever exercise service the tracker
 * currently uses. Every tracker property change is forwarded to the view. A change to
 * ExerciseService also refreshes the two derived flags. InitializeData and RefreshCommand both go
 * through FetchExercise, the refresh forcing an update.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MetaTracker.ViewModel
{
    class ExerciseServiceViewModel: TrackerBaseViewModel
    {
        /// <summary>
        /// Returns the tracker's own collection, so the view sees the tracker's additions and
        /// removals directly.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<NetLib.IExerciseResults> ExerciseData { get { return tracker.ExerciseData; } }

        public bool IsUsingFatSecret { get { return (tracker.ExerciseService == ServiceEnum.FatSecret); } }

        public bool IsUsingFitbit { get { return (tracker.ExerciseService == ServiceEnum.Fitbit); } }

        internal ExerciseServiceViewModel()
        {
            // Subscribed for the life of this view model; it is never detached here.
            tracker.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(tracker_PropertyChanged);
        }

        public System.Windows.Input.ICommand RefreshCommand
        {
            get
            {
                // The command is always enabled.
                return Commands.GetOrCreateCommand(() => RefreshCommand,
                                                    (parameter) => DoRefreshCommand(parameter),
                                                    () => true);
            }
        }
        private void DoRefreshCommand(object parameter)
        {
            // Passes true, so a refresh requests a forced update rather than a normal fetch.
            FetchExercise(true);
        }

        private void tracker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Forwarded under the same name, so the view can bind to ExerciseData as it changes in
            // the tracker.
            NotifyPropertyChanged(e.PropertyName);

            // The two flags are computed from ExerciseService, so they must be re-announced
            // whenever it changes.
            if (e.PropertyName == "ExerciseService")
            {
                NotifyPropertyChanged("IsUsingFatSecret");
                NotifyPropertyChanged("IsUsingFitbit");
            }
        }

        

        internal void InitializeData()
        {
            FetchExercise();
        }
        
        /// <summary>
        /// Returns false when no fetch is possible, and for None, Withings or any unlisted value;
        /// otherwise it returns the tracker's result, which may be null.
        /// </summary>
        internal bool? FetchExercise(bool forceUpdate = false)
        {
            switch (tracker.ExerciseService)
            {
                case ServiceEnum.None:
                    return false;
                case ServiceEnum.Withings:
                    return false;
                case ServiceEnum.FatSecret:
                    return tracker.FetchExerciseFatSecret(forceUpdate);
                case ServiceEnum.Fitbit:
                    return tracker.FetchExerciseFitbit(forceUpdate);
            }
            return false;
        }
    }
}
