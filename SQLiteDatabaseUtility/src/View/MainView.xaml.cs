/*
 * Code-behind for the main window. It sets the title text from the "Title" entry in the
 * application's appSettings, and keeps the output scroller pinned to the bottom as new content
 * arrives. Up and Down in the command box are forwarded to the view model's history commands. When
 * the window loads, it creates the view model as the DataContext and puts keyboard focus in the
 * command box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SQLiteDatabaseUtility.ViewModel;
using System.Windows.Input;
using System.Configuration;

namespace SQLiteDatabaseUtility.View
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();
            TitleTxtBlock.Text = System.Configuration.ConfigurationManager.AppSettings["Title"];
            Scroller.ScrollChanged += new ScrollChangedEventHandler(Scroller_ScrollChanged);
            // PreviewKeyDown tunnels, so the arrow keys reach this handler before the TextBox
            // itself acts on them.
            ExecuteTxtBox.PreviewKeyDown += new KeyEventHandler(ExecuteTxtBox_KeyDown);
        }

        private void ExecuteTxtBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                (this.DataContext as MainViewModel).HistoryUpCommand.Execute(new Object());
            }
            else if (e.Key == Key.Down)
            {
                (this.DataContext as MainViewModel).HistoryDownCommand.Execute(new Object());
            }
        }

        void Scroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The extent height changes only when content is added or removed, so a user scrolling
            // by hand is not pulled back to the bottom.
            if (e.ExtentHeightChange != 0)
            {
                (sender as ScrollViewer).ScrollToBottom();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = new MainViewModel();
            Keyboard.Focus(ExecuteTxtBox);
        }
    }
}
