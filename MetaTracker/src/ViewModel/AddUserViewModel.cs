/*
 * Validates a new account's username and password entry and hands registration to the tracker.
 * Register first checks that both passwords are present and the same length. It then copies each
 * secure string into unmanaged memory and compares them character by character. Only if they match
 * does it call RegisterNewUser, publishing whatever message that call returns as ErrorMessage. The
 * unmanaged copies are wiped and freed whatever the outcome.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Security;

namespace MetaTracker.ViewModel
{
    class AddUserViewModel: TrackerBaseViewModel
    {
        public string NewUserName { get; set; }
        public SecureString NewPassword { get; set; }
        public SecureString NewPasswordConfirmation { get; set; }

        /// <summary>
        /// The setter raises a change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public string ErrorMessage { 
            get { return _errorMessage; }
            set {
                _errorMessage = value;
                NotifyPropertyChanged("ErrorMessage");
            }
        }
        private string _errorMessage = "";

        /// <summary>
        /// Starts NewUserName empty rather than null.
        /// </summary>
        internal AddUserViewModel()
        {
            NewUserName = "";
        }

        /// <summary>
        /// Returns true only when the tracker reports the user as registered; the password is
        /// passed on still in its secure form.
        /// </summary>
        public unsafe bool Register(SecureString one, SecureString two)
        {
            // Null or unequal lengths fail before any unmanaged copy is made; for example, lengths
            // 4 and 5 fail here.
            if ((one == null) || (two == null) || (one.Length != two.Length))
            {
                ErrorMessage = "Passwords do not match";
                return false;
            }

            // Starting at zero lets the finally block free only the buffers that were actually
            // allocated.
            IntPtr ptr1 = IntPtr.Zero;
            IntPtr ptr2 = IntPtr.Zero;
            try
            {
                ptr1 = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(one);
                ptr2 = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(two);
                char* pointer1 = (char*)ptr1.ToPointer();
                char* pointer2 = (char*)ptr2.ToPointer();
                // Because the lengths are equal, both strings reach their terminator together;
                // "abc" against "abd" matches twice and then fails on the third character.
                while ((0 != *pointer1) && (0 != *pointer2))
                {
                    if (*pointer1 != *pointer2)
                    {
                        ErrorMessage = "Passwords do not match";
                        return false;
                    }
                    pointer1 += 1;
                    pointer2 += 1;
                }
                bool wasRegistered = false;
                // The tracker's message replaces ErrorMessage on success as well as on failure.
                ErrorMessage = tracker.RegisterNewUser(NewUserName, one, out wasRegistered);
                return wasRegistered;
            }
            finally
            {
                // ZeroFreeBSTR wipes each plaintext copy before freeing it, including after an
                // early return from a mismatch.
                if (ptr1 != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptr1);
                }
                if (ptr2 != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptr2);
                }
            }
        }
    }
}
