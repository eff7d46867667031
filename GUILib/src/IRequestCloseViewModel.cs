/*
 * Lets a view model ask its view to close and pass back a dialog result.
 */
using System;

namespace GUILib
{
    public interface IRequestCloseViewModel
    {
        event EventHandler<DialogResultsEventArgs> RequestClose;
    }
}
