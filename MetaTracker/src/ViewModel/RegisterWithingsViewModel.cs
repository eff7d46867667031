/*
 * Dialog view model for registering a scale account by user ID and public key. Both setters raise
 * change notifications, and the register command can run only when both strings are non-empty.
 * Registering asks the shared tracker, which answers with three states. Only success closes the
 * dialog, with result true. Cancel closes it with a null result.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GUILib;

namespace MetaTracker.ViewModel {
    internal class RegisterWithingsViewModel : TrackerBaseViewModel, IRequestCloseViewModel {
        public string WithingsPublicKey {
            get {
                return this._WithingsPublicKey;
            }
            set {
                this._WithingsPublicKey = value;
                this.NotifyPropertyChanged("WithingsPublicKey");
            }
        }
        private string _WithingsPublicKey;

        public string WithingsUserID {
            get {
                return this._WithingsUserID;
            }
            set {
                this._WithingsUserID = value;
                this.NotifyPropertyChanged("WithingsUserID");
            }
        }
        private string _WithingsUserID;

        public event EventHandler<DialogResultsEventArgs> RequestClose;

        public RegisterWithingsViewModel() : base() { }

        public ICommand CancelCommand {
            get {
                // Cancel closes with a null result, which keeps it apart from the true result that
                // a successful registration sends.
                return Commands.GetOrCreateCommand(() => this.CancelCommand, parameter => this.RequestClose(this, new DialogResultsEventArgs(null)), () => true);
            }
        }

        public ICommand RegisterWithingsCommand {
            get {
                return Commands.GetOrCreateCommand(() => this.RegisterWithingsCommand, parameter => this.DoRegisterCommand(parameter),
                    () => !string.IsNullOrEmpty(this.WithingsUserID) && !string.IsNullOrEmpty(this.WithingsPublicKey));
            }
        }



        private void DoRegisterCommand(object parameter) {
            // The nullable result has three meanings: null means the user ID is unknown; false
            // means the key is wrong or sharing is disabled; true means registered.
            var weighRegistered = this.tracker.RegisterWithingsWithPublicKey(this.WithingsUserID, this.WithingsPublicKey);

            if (!weighRegistered.HasValue) {
                MessageBox.Show("User not found in the Withings database.  Please copy/paste the UserID and Public Key again.", "User not found!");
                return;
            }


            // After a failure message the method returns without raising RequestClose, so the
            // dialog stays open and the user can correct the fields and retry.
            if (weighRegistered == false) {
                MessageBox.Show(
"This Public Key is incorrect, OR  this user does not have sharing settings enabled.  \nPlease check the \"Activate weight sharing\" box on the Withings site, and try again.",
"User is not sharing data!");
                return;
            }

            if (weighRegistered == true) {
                MessageBox.Show("Success!");
                // Only this path closes the dialog, with result true.
                RequestClose(this, new DialogResultsEventArgs(true));
            }
        }
    }
}
