/*
 * Presents the tracker's food intake data and pulls it from the food service the tracker is set to
 * use. Tracker property changes are passed straight through to the view. When FoodIntakeService
 * changes, the two service flags are announced as well. Initial loading and the refresh command
 * both route through FetchFoodIntake, the refresh with a forced update.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MetaTracker.ViewModel
{
    class FoodIntakeServiceViewModel: TrackerBaseViewModel
    {
        /// <summary>
        /// Exposes the tracker's collection itself rather than a copy.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<NetLib.IFoodIntakeResults> FoodData { get { return tracker.FoodData; } }

        public bool IsUsingFatSecret { get { return (tracker.FoodIntakeService == ServiceEnum.FatSecret); } }

        public bool IsUsingFitbit { get { return (tracker.FoodIntakeService == ServiceEnum.Fitbit); } }

        internal FoodIntakeServiceViewModel()
        {
            // Forwarding starts at construction and is not removed by this class.
            tracker.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(tracker_PropertyChanged);
        }

        public System.Windows.Input.ICommand RefreshCommand
        {
            get
            {
                // The can-execute delegate is constant true.
                return Commands.GetOrCreateCommand(() => RefreshCommand,
                                                    (parameter) => DoRefreshCommand(parameter),
                                                    () => true);
            }
        }
        private void DoRefreshCommand(object parameter)
        {
            // A refresh always forces the fetch.
            FetchFoodIntake(true);
        }

        private void tracker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Lets FoodData bindings update when the tracker raises that name.
            NotifyPropertyChanged(e.PropertyName);

            // IsUsingFatSecret and IsUsingFitbit depend on this property, so they have no change
            // events of their own otherwise.
            if (e.PropertyName == "FoodIntakeService")
            {
                NotifyPropertyChanged("IsUsingFatSecret");
                NotifyPropertyChanged("IsUsingFitbit");
            }
        }

        

        internal void InitializeData()
        {
            FetchFoodIntake();
        }

        /// <summary>
        /// None, Withings and unlisted values yield false; FatSecret and Fitbit delegate to the
        /// tracker, whose nullable result is passed back unchanged.
        /// </summary>
        internal bool? FetchFoodIntake(bool forceUpdate = false)
        {
            switch (tracker.FoodIntakeService)
            {
                case ServiceEnum.None:
                    return false;
                case ServiceEnum.Withings:
                    return false;
                case ServiceEnum.FatSecret:
                    return tracker.FetchFoodFatSecret(forceUpdate);
                case ServiceEnum.Fitbit:
                    return tracker.FetchFoodFitbit(forceUpdate);
            }
            return false;
        }
    }
}
