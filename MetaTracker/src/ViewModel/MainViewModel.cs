/*
 * Exposes the tracker's per-user settings and weekly statistics to the main window. The three
 * service choices read and write straight through to the tracker, and the link flags and the
 * statistics collection are read from it. Commands open the link dialogs, unlink a service or
 * rebuild the statistics. The link and unlink commands can run only while IsLoggedOn holds, and
 * the statistics command only while UserHasStatistics holds.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MetaTracker.Model;
using MetaTracker.View;

namespace MetaTracker.ViewModel
{
    /// <summary>
    /// The main window's view model: the "User Settings" tab (which service supplies weight, food
    /// intake and exercise; linking and unlinking services) and the weekly statistics.
    /// </summary>
    class MainViewModel : TrackerBaseViewModel
    {
        /// <summary>
        /// The view model stores nothing itself: getting and setting pass straight to the tracker,
        /// so the tracker owns the value.
        /// </summary>
        public ServiceEnum WeightService { get { return tracker.WeightService; } set { tracker.WeightService = value; } }
        public ServiceEnum FoodIntakeService { get { return tracker.FoodIntakeService; } set { tracker.FoodIntakeService = value; } }
        public ServiceEnum ExerciseService { get { return tracker.ExerciseService; } set { tracker.ExerciseService = value; } }

        public bool HasWithings { get { return tracker.HasWithings; } }
        public bool HasFitbit { get { return tracker.HasFitbit; } }
        public bool HasFatSecret { get { return tracker.HasFatSecret; } }

        public ObservableCollection<WeeklyStatistics> WeeklyStats { get { return tracker.WeeklyStats; } }

        public ICommand RegisterWithingsCommand
        {
            // The dialog is modal, so the command returns only after that window closes.
            get { return Commands.GetOrCreateCommand(() => RegisterWithingsCommand, parameter => new RegisterWithingsView().ShowDialog(), () => IsLoggedOn); }
        }

        public ICommand RegisterFitbitCommand
        {
            get { return Commands.GetOrCreateCommand(() => RegisterFitbitCommand, parameter => new RegisterFitbitView().ShowDialog(), () => IsLoggedOn); }
        }

        public ICommand RegisterFatSecretCommand
        {
            get { return Commands.GetOrCreateCommand(() => RegisterFatSecretCommand, parameter => new RegisterFatSecretView().ShowDialog(), () => IsLoggedOn); }
        }

        /// <summary>
        /// Unlinks the service given as the parameter (a ServiceEnum or its name).
        /// </summary>
        public ICommand DeleteServiceCommand
        {
            get
            {
                // The parameter's ToString is parsed, so a ServiceEnum value and its name both
                // work; the string "X" parses to the member named X, and a numeric string parses
                // to that underlying value. A null parameter throws NullReferenceException, and a
                // name that is not in ServiceEnum makes Enum.Parse throw ArgumentException.
                return Commands.GetOrCreateCommand(() => DeleteServiceCommand,
                    parameter => tracker.DeleteService((ServiceEnum)Enum.Parse(typeof(ServiceEnum), parameter.ToString())), () => IsLoggedOn);
            }
        }

        public ICommand BuildStatisticsCommand
        {
            // This command is gated by UserHasStatistics rather than by IsLoggedOn.
            get { return Commands.GetOrCreateCommand(() => BuildStatisticsCommand, parameter => tracker.BuildStatistics(), () => UserHasStatistics); }
        }
    }
}
