/*
 * View model for a single-line SQL console. The command box binds to Command, and running it adds
 * the text to PreviousCommands and echoes it to Output. The text is run through SQLiteExecutor and
 * the returned string is added to Output, then the history cursor is reset and the input cleared.
 * Up and Down shift CommandNumber, an offset back from the newest history entry. TraverseHistory
 * then keeps that offset in range and loads the matching entry into Command.
 */
using System;
using GUILib;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using SQLLib;

namespace SQLiteDatabaseUtility.ViewModel
{
    class MainViewModel: ViewModelBase
    {
        private readonly ObservableCollection<string> _output;
        private readonly ObservableCollection<string> _previousCommands;
        public ObservableCollection<string> Output { get { return _output; } }
        public ObservableCollection<string> PreviousCommands { get { return _previousCommands; } }

        private string _command;
        public string Command 
        { 
            get
            {
                return _command;
            }
            set
            {
                _command = value;
                NotifyPropertyChanged("Command");
                // Execute availability depends on Command, so bound controls are told to re-query
                // it whenever the text changes.
                NotifyPropertyChanged("CanExecuteCommand");
            }
        }

        private SQLiteExecutor Executor;

        public MainViewModel()
        {
            Executor = new SQLiteExecutor();
            // Starting with an empty string rather than null keeps the Length check in
            // CanExecuteCommand from failing.
            Command = "";
            CommandNumber = -1;
            _output = new ObservableCollection<string>();
            _previousCommands = new ObservableCollection<string>();
            Output.Add("Type !Help or Help to view avaliable commands.");
        }

        public ICommand ExecuteCommandCommand 
        { 
            get 
            { 
                // The lambdas supply the action to run and the check that enables it, so execution
                // is disabled while the box is empty.
                return Commands.GetOrCreateCommand(() => ExecuteCommandCommand, 
                    parameter => DoExecuteCommand(parameter), 
                    () => CanExecuteCommand());
            }
        }

        private void DoExecuteCommand(object parameter)
        {
            PreviousCommands.Add(Command);
            Output.Add("\nExecuting Command: " + Command);
            bool returnCode;
            // Output receives the echoed command line first and then the executor's result text,
            // in that order.
            Output.Add(Executor.ExecuteCommand(Command, out returnCode));
            CommandNumber = -1;
            Command = "";
        }

        private bool CanExecuteCommand()
        {
            if (Command.Length == 0)
            {
                return false;
            }
            else return true;
        }

        /// <summary>
        /// -1 means no history entry is selected, 0 is the newest entry, and larger values go
        /// further back.
        /// </summary>
        private int CommandNumber = -1;

        public ICommand HistoryUpCommand
        {
            get
            {
                return Commands.GetOrCreateCommand(() => HistoryUpCommand,
                    parameter => DoHistoryUpCommand(parameter),
                    () => true);
            }
        }

        private void DoHistoryUpCommand(object parameter)
        {
            CommandNumber++;
            TraverseHistory();
        }

        public ICommand HistoryDownCommand
        {
            get
            {
                return Commands.GetOrCreateCommand(() => HistoryDownCommand,
                    parameter => DoHistoryDownCommand(parameter),
                    () => true);
            }
        }

        private void DoHistoryDownCommand(object parameter)
        {
            CommandNumber--;
            TraverseHistory();
        }

        private void TraverseHistory()
        {
            // Moving below the newest entry, or browsing an empty history, returns to a blank
            // prompt. For example, Down from offset 0 gives -1, which clears the box.
            if (CommandNumber < 0 || PreviousCommands.Count == 0)
            {
                CommandNumber = -1;
                Command = "";
            }
            else if (PreviousCommands.Count - CommandNumber <= 0)
            {
                // Going Up past the oldest entry clamps there. With 3 entries, offset 3 gives 3 -
                // 3 = 0, so the offset resets to 2, which is index 0, the oldest.
                CommandNumber = PreviousCommands.Count - 1;
                Command = PreviousCommands[PreviousCommands.Count - 1 - CommandNumber];
            }
            else
            {
                // Offsets count back from the end. With 3 entries, offset 0 maps to index 2, the
                // newest.
                Command = PreviousCommands[PreviousCommands.Count - 1 - CommandNumber];
            }
        }
    }
}
