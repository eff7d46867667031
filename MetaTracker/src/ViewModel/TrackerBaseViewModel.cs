/*
 * Forms the base for the tracker's view models: each instance binds to one TrackerModel, reusing
 * TrackerModel.SingletonInstance when it is set and building a new model otherwise. Login and
 * user-data properties read straight through to that model. The model's PropertyChanged events are
 * re-raised under the same property name, so bindings on this view model refresh when the model
 * changes.
 */
using System;
using System.ComponentModel;
using System.Windows;

using GUILib;

using MetaTracker.Model;

namespace MetaTracker.ViewModel
{
    internal class TrackerBaseViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once in the constructor; derived view models read it and subscribe to it directly.
        /// </summary>
        protected TrackerModel tracker;

        public string UserName
        {
            get
            {
                return tracker.UserName;
            }
            set
            {
                tracker.UserName = value;

                // Only this setter raises a notification itself; the read-only properties rely on
                // the model's own PropertyChanged being forwarded.
                NotifyPropertyChanged("UserName");
            }
        }

        public bool IsLoggedOn
        {
            get
            {
                return tracker.IsLoggedOn;
            }
        }

        public string LoginMessage
        {
            get
            {
                return tracker.LoginMessage;
            }
        }

        public bool UserHasExercise { get { return tracker.UserHasExercise; } }
        public bool UserHasFood { get { return tracker.UserHasFood; } }
        public bool UserHasWeight { get { return tracker.UserHasWeight; } }
        public bool UserHasStatistics { get { return tracker.UserHasStatistics; } }

        public TrackerBaseViewModel()
        {
            if (TrackerModel.SingletonInstance == null)
            {
                tracker = new TrackerModel();
            }
            else
            {
                tracker = TrackerModel.SingletonInstance;
            }

            tracker.LoginStateChanged += new TrackerModel.UpdateBindingsEventHandler(UpdateProperties);
            tracker.PropertyChanged += new PropertyChangedEventHandler(tracker_PropertyChanged);
        }

        private void tracker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(e.PropertyName);
        }

        private void UpdateProperties(Object sender, EventArgs e)
        {
        }
    }
}
