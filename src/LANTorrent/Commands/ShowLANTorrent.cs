/*
 * Command that returns the main window to the normal state from minimized or maximized. It can
 * always run, and this class never raises CanExecuteChanged.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace LANTorrent.Commands
{
    public class ShowLANTorrent : ICommand
    {

        #region Command Members
        public void Execute(object parameter)
        {
            App.MainWnd.WindowState = WindowState.Normal;
        }
        public bool CanExecute(object parameter)
        {
            return true;
        }
        #endregion

        #region ICommand Members
        public event EventHandler CanExecuteChanged;
        #endregion


    }
}
