/*
 * Exposes weight readings from whichever service the shared TrackerModel is set to use, and
 * fetches them on demand. InitializeData and RefreshCommand both go through FetchWeight, which
 * picks the model's fetch method from tracker.WeightService. Refresh forces an update and the
 * initial load does not. Model property changes are forwarded, with extra notifications for values
 * that depend on them.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

using NetLib;

namespace MetaTracker.ViewModel
{
    class WeightServiceViewModel : TrackerBaseViewModel
    {
        public ObservableCollection<IWeightResults> WeightData
        {
            get
            {
                return tracker.WeightData;
            }
        }

        /// <summary>
        /// Both flags are derived from WeightService, so they are re-announced whenever that
        /// property changes.
        /// </summary>
        public bool IsUsingFatSecret { get { return tracker.WeightService == ServiceEnum.FatSecret; } }
        public bool IsUsingFitbit { get { return tracker.WeightService == ServiceEnum.Fitbit; } }

        internal WeightServiceViewModel()
        {
            // This adds a second handler beside the base class's, so this view model raises each
            // model property name twice.
            tracker.PropertyChanged += new PropertyChangedEventHandler(tracker_PropertyChanged);
        }

        #region Commands
        public ICommand RefreshCommand
        {
            get
            {
                // The availability predicate always returns true, so refresh can be invoked
                // whatever service is selected.
                return Commands.GetOrCreateCommand(() => RefreshCommand, 
                    parameter => DoRefreshCommand(parameter), 
                    () => true);
            }
        }

        private void DoRefreshCommand(object parameter)
        {
            FetchWeight(true);
        }
        #endregion

        private void tracker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(e.PropertyName);

            if (e.PropertyName == "FatSecretWeightResults" ||
                e.PropertyName == "WithingsWeightResults" ||
                e.PropertyName == "FitbitWeightResults")
            {
                NotifyPropertyChanged("GenericMaybe");
            }
            else if (e.PropertyName == "WeightService")
            {
                NotifyPropertyChanged("IsUsingFatSecret");
                NotifyPropertyChanged("IsUsingFitbit");
            }

        }

        internal void InitializeData()
        {
            FetchWeight();
        }

        /// <summary>
        /// Returns false for ServiceEnum.None or an unlisted value, otherwise the model's own
        /// result; for example, with WeightService set to Fitbit, FetchWeight(true) returns
        /// FetchWeightFitbit(true).
        /// </summary>
        internal bool? FetchWeight(bool forceUpdate = false)
        {
            switch (tracker.WeightService)
            {
                case ServiceEnum.None:
                    return false;

                case ServiceEnum.Withings:
                    return tracker.FetchWeightWithings(forceUpdate);

                case ServiceEnum.FatSecret:
                    return tracker.FetchWeightFatSecret(forceUpdate);

                case ServiceEnum.Fitbit:
                    return tracker.FetchWeightFitbit(forceUpdate);

                default:
                    return false;
            }
        }
    }
}
