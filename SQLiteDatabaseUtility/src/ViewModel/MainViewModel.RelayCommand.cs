/*
 * Runs a console-like SQL session. Executing records the current Command text in the history and
 * the output, runs it through the executor, adds each result line indented, adds a separator and
 * then clears the input. The two history commands move one shared index through the saved commands
 * and copy the selected entry back into Command. Each command object is created on first access
 * and then reused.
 */
using System;
using System.Windows.Input;
using GUILib;
using System.Collections.ObjectModel;
using SQLLib;
using System.Diagnostics.Contracts;

namespace SQLiteDatabaseUtility.ViewModel
{
    class MainViewModel : ViewModelBase
    {
        #region Output Info

        private readonly ObservableCollection<string> _output;

        public ObservableCollection<string> Output
        {
            get { return _output; }
        }

        private readonly ObservableCollection<string> _previousCommands;

        public ObservableCollection<string> PreviousCommands
        {
            get { return _previousCommands; }
        }

        /// <summary>
        /// Index into the saved commands for history navigation; it starts at 0, and the up and
        /// down steps keep it between 0 and Count-1.
        /// </summary>
        private int CommandNumber;
        private String _command;
        public string Command
        {
            get { return _command; }
            set
            {
                _command = value;
                // Bindings pick up history recalls and the clearing after execution through this
                // notification.
                RaisePropertyChanged("Command");
            }
        }

        #endregion

        private SQLiteExecutor Executor;
        
        #region Execute Command

        private RelayCommand _executeCommandCommand;

        /// <summary>
        /// Gets the ExecuteCommandCommand.
        /// </summary>
        public ICommand ExecuteCommandCommand
        {
            get
            {
                // Created once and cached, so every binding gets the same RelayCommand instance.
                if (_executeCommandCommand == null)
                {
                    _executeCommandCommand = new RelayCommand(
                        param => DoExecuteCommand(param), CanExecuteCommand);
                }

                return _executeCommandCommand;
            }
        }

        private void DoExecuteCommand(object parameter)
        {
            // save the command to the history list
            _previousCommands.Add(this.Command);
            _output.Add(this.Command);
            // A command whose result has two lines adds four output entries: the echoed command,
            // two indented lines and the separator.
            string[] outData = Executor.Execute(Command);
            foreach (var line in outData)
            {
                _output.Add("   "+line);
            }
            _output.Add("---------------------------------");
            // Assigning through the property rather than the field raises the notification that
            // clears the bound input.
            this.Command = "";
        }

        private bool CanExecuteCommand()
        {
            return true;
        }
        #endregion

        #region HistoryUp Command

        private RelayCommand _historyUpCommand;

        /// <summary>
        /// Gets the HistoryUpCommand.
        /// </summary>
        public ICommand HistoryUpCommand
        {
            get
            {
                if (_historyUpCommand == null)
                {
                    _historyUpCommand = new RelayCommand(
                        param => DoHistoryUpCommand(param), () => true);
                }

                return _historyUpCommand;
            }
        }

        private void DoHistoryUpCommand(object parameter)
        {
            // Commands are appended, so higher indexes hold newer entries; with three saved,
            // repeated presses go 0, 1, 2 and then stay at 2.
            if (CommandNumber < _previousCommands.Count - 1)
            {
                CommandNumber++;
            }
            TraverseHistory();
        }

        #endregion

        #region HistoryDown Command

        private RelayCommand _historyDownCommand;

        /// <summary>
        /// Gets the HistoryDownCommand.
        /// </summary>
        public ICommand HistoryDownCommand
        {
            get
            {
                if (_historyDownCommand == null)
                {
                    _historyDownCommand = new RelayCommand(
                        param => DoHistoryDownCommand(param), () => true);
                }

                return _historyDownCommand;
            }
        }

        private void DoHistoryDownCommand(object parameter)
        {
            // Stops at 0, the oldest entry.
            if (CommandNumber > 0)
            {
                CommandNumber--;
            }
            TraverseHistory();
        }

        private void TraverseHistory()
        {
            // Without this guard, indexing the empty list would throw ArgumentOutOfRangeException
            // if history is browsed before any command runs.
            if (_previousCommands.Count == 0)
            {
                return;
            }
            Command = _previousCommands[CommandNumber];
        }

        #endregion

    }
}
