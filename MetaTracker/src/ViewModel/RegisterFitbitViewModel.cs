/*
 * Drives Fitbit OAuth registration. RequestToken asks the tracker for an authorization URL and
 * publishes it through URL for the view to display. The user enters the verification code shown by
 * Fitbit, which enables the validate command. Validation exchanges the code for an access token,
 * closing the dialog on success or clearing the code on failure.
 */
using System.Windows.Input;
using System.Windows;
using GUILib;

namespace MetaTracker.ViewModel
{
    class RegisterFitbitViewModel : TrackerBaseViewModel, IRequestCloseViewModel
    {
        /// <summary>
        /// Raised with a true dialog result after a successful token exchange.
        /// </summary>
        public event System.EventHandler<DialogResultsEventArgs> RequestClose; 
        
        /// <summary>
        /// Each assignment notifies, which is the signal the view uses to navigate.
        /// </summary>
        public string URL { get { return _URL; } set { _URL = value; NotifyPropertyChanged("URL"); } }
        private string _URL = "http://www.xkcd.com/";
        
        public string VerificationCode { get { return _Verification; } set { _Verification = value; NotifyPropertyChanged("VerificationCode"); } }
        private string _Verification = "";

        public RegisterFitbitViewModel()
        {
            
        }

        /// <summary>
        /// Enabled only when VerificationCode is non-empty.
        /// </summary>
        public ICommand ValidateOauthCommand
        {
            get
            {
                return Commands.GetOrCreateCommand(() => ValidateOauthCommand,
                                                    (parameter) => DoValidateOauthCommand(parameter),
                                                    () => CanValidate());
            }
        }
        private void DoValidateOauthCommand(object parameter)
        {
            // The tracker performs the exchange and reports whether it succeeded.
            if (tracker.RegisterFitbit_GetAccessToken(VerificationCode))
            {
                RequestClose(this, new DialogResultsEventArgs(true));
            }
            else
            {
                MessageBox.Show("The Validation Code appears to be incorrect, or expired.  Please try again.", "Error Validating");
                // Clearing the code also disables the command until a new one is typed.
                VerificationCode = "";
            }
        }
        private bool CanValidate()
        {
            return (!string.IsNullOrEmpty(VerificationCode));
        }


        /// <summary>
        /// Must run before validation, since the code is only obtained after the user visits this
        /// URL.
        /// </summary>
        public void RequestToken()
        {
            URL = tracker.RegisterFitbit_GetRequestURL();
        }
    }
}
