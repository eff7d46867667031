/*
 * View model for the login tab. Password is not held here; it reads and writes the shared
 * tracker's password. The toggle command logs in or off depending on IsLoggedOn, then raises
 * notifications so the bound state, caption and message refresh. Other commands clear the user
 * name or open the add-user dialog modally.
 */
using System.Windows;
using System.Windows.Input;
using MetaTracker.View;
using System.Diagnostics;
using MetaTracker.Model;

namespace MetaTracker.ViewModel {
    class UserSelectionTabViewModel : TrackerBaseViewModel {

        /// <summary>
        /// The underscore makes L the access key in WPF. The caption is computed from IsLoggedOn,
        /// so it changes only when a notification is raised for it.
        /// </summary>
        public string LogonButtonText {
            get {
                if (this.IsLoggedOn)
                    return "_Log Off ";
                else
                    return "_Log In "; 
            }
        }

        public System.Security.SecureString Password {
            get {
                return this.tracker.Password;
            }
            set {
                this.tracker.Password = value;
            }
        }

        internal UserSelectionTabViewModel() : base() {
            Debug.WriteLine("## UserSelectionTabView Constructor called");
        }

        public System.Windows.Input.ICommand ToggleLoginCommand {
            get {
                return Commands.GetOrCreateCommand(() => this.ToggleLoginCommand, parameter => this.DoToggleLogin(parameter), () => true);
            }
        }

        private void DoToggleLogin(object parameter) {
            if (!this.IsLoggedOn) {
                tracker.Login();
            } else {
                tracker.Logoff();
            }
            // The login state, the caption derived from it and the message are all announced after
            // the tracker call. Without these notifications the bound controls would keep showing
            // the previous state.
            NotifyPropertyChanged("IsLoggedOn");
            NotifyPropertyChanged("LogonButtonText");
            NotifyPropertyChanged("LoginMessage");
 
        }

        public System.Windows.Input.ICommand ClearFieldsCommand {
            get {
                return Commands.GetOrCreateCommand(() => this.ClearFieldsCommand, parameter => this.DoClearFields(parameter), () => true);
            }
        }

        private void DoClearFields(object parameter) {
            // Only the user name is reset; the tracker's password is left as it is.
            this.UserName = "";
            
        }

        public System.Windows.Input.ICommand AddNewUserCommand {
            get {
                return Commands.GetOrCreateCommand(() => this.AddNewUserCommand, parameter => this.DoAddNewUserCommand(parameter), () => true);
            }
        }

        private void DoAddNewUserCommand(object parameter) {
            
            AddUserWindow addUserWindow = new AddUserWindow();
            
            // ShowDialog blocks this command until the dialog is dismissed, either by a successful
            // registration or by the user.
            addUserWindow.ShowDialog();
            addUserWindow.Close();
        }
    }
}
