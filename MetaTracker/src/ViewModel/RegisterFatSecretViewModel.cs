/*
 * Holds the state of the FatSecret linking dialog. RequestToken asks the tracker for a sign-in URL
 * and stores it in URL, which raises a change notice. The validate command passes the typed code
 * to the tracker. On success it raises RequestClose with a true result. On failure it shows an
 * error and clears the code, which turns the command's can-execute test false until a new code is
 * typed.
 */
using System.Windows.Input;
using System.Windows;
using GUILib;

namespace MetaTracker.ViewModel
{
    /// <summary>
    /// Drives FatSecret linking. RequestToken publishes a sign-in URL, the user types the verification
    /// code shown there, and ValidateOauthCommand exchanges that code.
    /// </summary>
    class RegisterFatSecretViewModel : TrackerBaseViewModel, IRequestCloseViewModel
    {
        public event System.EventHandler<DialogResultsEventArgs> RequestClose;

        public string URL { get { return _URL; } set { _URL = value; NotifyPropertyChanged("URL"); } }
        /// <summary>
        /// Starts as about:blank, so URL is never null before RequestToken runs.
        /// </summary>
        private string _URL = "about:blank";

        public string VerificationCode { get { return _Verification; } set { _Verification = value; NotifyPropertyChanged("VerificationCode"); } }
        private string _Verification = "";

        public ICommand ValidateOauthCommand
        {
            get
            {
                return Commands.GetOrCreateCommand(() => ValidateOauthCommand,
                                                    (parameter) => DoValidateOauthCommand(parameter),
                                                    () => !string.IsNullOrEmpty(VerificationCode));
            }
        }
        private void DoValidateOauthCommand(object parameter)
        {
            if (tracker.RegisterFatSecret_GetAccessToken(VerificationCode))
            {
                // A handler must already be subscribed to RequestClose: with none, invoking the
                // event throws NullReferenceException.
                RequestClose(this, new DialogResultsEventArgs(true));
            }
            else
            {
                MessageBox.Show("The Validation Code appears to be incorrect, or expired.  Please try again.", "Error Validating");
                // Clearing the code makes the command's can-execute test false until the user
                // types another one.
                VerificationCode = "";
            }
        }

        public void RequestToken()
        {
            URL = tracker.RegisterFatSecret_GetRequestURL();
        }
    }
}
