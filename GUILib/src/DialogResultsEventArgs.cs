/*
 * Carries a nullable dialog result along with a close request, and defaults to null when none is
 * given.
 */
using System;

namespace GUILib
{
    public class DialogResultsEventArgs : EventArgs
    {
        private bool? _DialogResults;
        public bool? DialogResults => _DialogResults;
        public DialogResultsEventArgs(bool? dialogResults = null)
        {
            _DialogResults = dialogResults;
        }
    }
}
