/*
 * Code-behind for a log view that turns button clicks and list selection into calls on the
 * LogViewerViewModel held in the DataContext. A one-off save asks for a .txt path and passes it to
 * SaveLog. The continuous-logging toggle asks for a path when checked and switches the view
 * model's flag off when unchecked. List selection is copied into the view model's SelectedItem.
 */
using EvveTra.Studio.ViewModels.LogViewer;
using EvveTra.Studio.ViewModels.Resources;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvveTra.Studio.Controls;

/// <summary>
/// Interaction logic for LogViewer.xaml
/// </summary>
public partial class LogViewer : UserControl
{
	public LogViewer()
    {
        InitializeComponent();
    }

    private void SaveLogToFileButton_Click(object sender, RoutedEventArgs e)
    {
        SaveFileDialog dlg = new SaveFileDialog();
        dlg.DefaultExt = ".txt";
        dlg.Filter = "Text files (.txt)|*.txt";
        // The name holds the localized log label and the time to the minute, e.g.
        // "EvveTra_Studio_-_Log_2024_03_05__14_30" if the label reads "Log".
        dlg.FileName = string.Format("EvveTra_Studio_-_{0}_{1:yyyy_MM_dd__HH_mm}",
                                CommonRes.Log, DateTime.Now);
        var result = dlg.ShowDialog();

        // ShowDialog returns a nullable bool, so only an explicit OK saves; cancelling or closing
        // the dialog gives false and nothing is written.
        if (result == true)
        {
            var vm = this.DataContext as LogViewerViewModel;
            vm.SaveLog(dlg.FileName);
        }
    }

    private void EnableLoggingToFileButton_Checked(object sender, RoutedEventArgs e)
    {
        // When checked, the dialog offers the continuous log path set earlier, if any; otherwise
        // the default name carries only the date, not the time used by the one-off save.
        SaveFileDialog dlg = new SaveFileDialog();
        dlg.DefaultExt = ".txt";
        dlg.Filter = "Text files (*.txt)|*.txt";

        var vm = this.DataContext as LogViewerViewModel;

        if (!string.IsNullOrEmpty(vm.ContinuousLogFilePath))
        {
            dlg.FileName = vm.ContinuousLogFilePath;
        }
        else
        {
            dlg.FileName = string.Format("EvveTra_Studio_-_{0}_{1:yyyy_MM_dd}",
                                CommonRes.Log, DateTime.Now);
        }

        var result = dlg.ShowDialog();

        if (result == true)
        {
            // The path is set before the flag, so the chosen file is already in place when
            // continuous logging is switched on.
            vm.ContinuousLogFilePath = dlg.FileName;
            vm.EnableContinuousLogToDisk = true;
        }
        else
        {
            // Cancelling unchecks the toggle so it does not show logging as on; this raises
            // Unchecked, which sets EnableContinuousLogToDisk to false.
            EnableLoggingToFileButton.IsChecked = false;
        }
    }

    private void EnableLoggingToFileButton_Unchecked(object sender, RoutedEventArgs e)
    {
        var vm = this.DataContext as LogViewerViewModel;
        vm.EnableContinuousLogToDisk = false;
    }

    /// <summary>
    /// Notify of changed selection to the list box views
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var viewmodel = this.DataContext as LogViewerViewModel;
        if (null == viewmodel)
        {
            return;
        }

        // Only a ListView source is used; whichever ListView raised the event last sets the single
        // SelectedItem.
        var listView = e.Source as ListView;
        if (null != listView)
        {
            viewmodel.SelectedItem = listView.SelectedItem;
        }
    }
}
