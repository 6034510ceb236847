/*
 * Backs a log tool window that records channel status reports arriving from the communicator.
 * Incoming parameter groups are marshalled to the UI thread. Each ChannelStatusPg is expanded into
 * one row per channel report, inserted newest first into LogItems and optionally appended to a
 * continuous log file. LoggingEnabled gates capture and is forced off when the communicator goes
 * offline. EnableContinuousLogToDisk opens and closes the file, so ContinuousLogFilePath must be
 * set before it is turned on; Dispose detaches both communicator handlers and closes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra;
using GalaSoft.MvvmLight;
using EvveTra.Can.J1939;
using EvveTra.Windows.Core;
using EvveTra.Windows.Core.Commands;
using EvveTra.Studio.ViewModels.LogViewer.StatusReports;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Wpf.Controls;

namespace EvveTra.Studio.ViewModels.LogViewer
{
    public class LogViewerViewModel : SelectorToolWindowViewModel, IDisposable
    {
        #region Data members

        public const string ToolContentId = "LogViewerTool";
        /// <summary>
        /// Open only while EnableContinuousLogToDisk is true; this instance owns it and closes it
        /// through CloseContinuousFileStream.
        /// </summary>
        private FileStream continuousLogFileStream;
        private StreamWriter continuousLogFileStreamWriter;

        #endregion




        #region UI Properties

        private bool _loggingEnabled;
        private bool enableContinuousLogToDisk;

        public string ToggleLoggingButtonToolTipText
        {
            get
            {
                return LoggingEnabled ? LogViewerRes.DisableLogButtonText : LogViewerRes.EnableLogButtonText;
            }
        }

        #endregion
        #region Constructors

        public LogViewerViewModel(CommunicatorViewModel communicatorVm, ProjectViewModel project)
        {
            ContentId = ToolContentId;
            Title = LogViewerRes.HeaderText;

            this.CommunicatorVm = communicatorVm;
            this.Project = project;

            // These subscriptions keep this instance reachable from the communicator until Dispose
            // removes them.
            this.CommunicatorVm.Communicator.ParameterGroupReceived += CanController_ParameterGroupReceived;
            CommunicatorVm.StatusChanged += Communicator_StatusChanged;

            // Items are plain objects, so any value with a useful ToString can be logged; the view
            // binds through the CollectionViewSource.
            LogItems = new ThreadSafeObservableCollection<object>();
            LogItemsCollectionView = new CollectionViewSource { Source = LogItems };
        }


        private void CanController_ParameterGroupReceived(IParameterGroup parameterGroup, SourceInfo sourceInfo)
        {
            // The event may arrive off the UI thread, so Log is queued on the dispatcher.
            // LoggingEnabled is checked at receive time, not when the queued call runs.
            if (this.LoggingEnabled)
            {
                this.Dispatcher.BeginInvoke(new Action(() => this.Log(parameterGroup)));
            }
        }

        private void Communicator_StatusChanged()
        {
            // Going offline always stops capture, and capture stays off until LoggingEnabled is
            // set again.
            if (CommunicatorVm.IsOffline)
            {
                LoggingEnabled = false;
            }
        }

        #endregion




        #region Behavior

        /// <summary>
        /// Only ChannelStatusPg messages are logged; any other parameter group is dropped. The unit
        /// is matched by EvveTraSource. With no project the unit stays null, and SingleOrDefault
        /// throws if two units share that Id.
        /// </summary>
        public void Log(IParameterGroup message)
        {
            var dd = message as ChannelStatusPg;

            if (dd != null)
            {
                UnitViewModel unit = Project?.Units.SingleOrDefault(u => u.Id == dd.EvveTraSource);
                var channelStatus = new ChannelStatusViewModel(dd, unit);

                LogMultipleItems(channelStatus.Reports);
            }

            return;
        }



        public void LogMultipleItems(IEnumerable<object> items)
        {
            foreach(var item in items)
            {
                LogSingleItem(item);
            }
        }

        public void LogSingleItem(object item)
        {
            if (this.EnableContinuousLogToDisk)
            {
                LogToContinuousLogFile(item);
            }

            // Inserting at index 0 keeps the newest item at the top, so both LogItems and saved
            // logs run newest first.
            this.LogItems.Insert(0, item);
        }

        private void LogToContinuousLogFile(object logItem)
        {
            // WriteLine on an object writes its ToString, which for channel reports is the
            // tab-separated line from ChannelReportViewModel. Flushing after each line keeps the
            // file current for readers sharing it.
            this.continuousLogFileStreamWriter.WriteLine(logItem);
            this.continuousLogFileStreamWriter.Flush();
        }


        public void SaveLog(string filePath)
        {
            // FileMode.Create replaces any existing file; lines follow LogItems order, newest
            // first.
            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                var sw = new StreamWriter(fs);
                foreach(object line in GetLogFileLines())
                {
                    sw.WriteLine(line);
                    sw.Flush();
                }
            }
        }

        private IEnumerable<object> GetLogFileLines()
        {
            foreach(object logItem in LogItems)
            {
                yield return logItem.ToString();
            }
        }


        private void CloseContinuousFileStream()
        {
            if (this.continuousLogFileStreamWriter != null)
            {
                this.continuousLogFileStreamWriter.Close();
            }

            if (this.continuousLogFileStream != null)
            {
                this.continuousLogFileStream.Close();
            }
        }

        #endregion
















        #region Properties

        public CommunicatorViewModel CommunicatorVm
        {
            get;
            set;
        }

        public ProjectViewModel Project
        {
            get;
            set;
        }

        public ThreadSafeObservableCollection<object> LogItems { get; set; }

        public CollectionViewSource LogItemsCollectionView { get; private set; }


        public bool LoggingEnabled
        {
            get { return _loggingEnabled; }
            set
            {
                if (_loggingEnabled == value)
                {
                    return;
                }

                // Enabling while offline first tries to go online; if the communicator is still
                // not online, the stored value stays false.
                if (value && CommunicatorVm.IsOffline)
                {
                    CommunicatorVm.GoOnline();
                }

                if (!value || CommunicatorVm.IsOnline)
                {
                    _loggingEnabled = value;
                }
                    
                // The LoggingEnabled notification is raised even when the value was not stored,
                // and it is posted to the dispatcher. A bound toggle that already flipped is then
                // re-read after the binding update and snaps back to the real state.
                ButtonVisibleToggle();
                RaisePropertyChanged("ToggleLoggingButtonToolTipText");
            }
        }

        private void ButtonVisibleToggle()
        {
            Dispatcher.BeginInvoke(new Action(() => RaisePropertyChanged("LoggingEnabled")), System.Windows.Threading.DispatcherPriority.Normal);
        }

        public bool EnableContinuousLogToDisk
        {
            get { return this.enableContinuousLogToDisk; }
            set
            {
                if (this.enableContinuousLogToDisk == value)
                {
                    return;
                }

                if (value)
                {
                    // Any previously open file is closed before reopening. An unset path makes the
                    // FileStream constructor throw before the flag is set.
                    CloseContinuousFileStream();

                    // Append keeps earlier content; FileShare.Read lets other programs read the
                    // file while it is being written.
                    this.continuousLogFileStream = new FileStream(this.ContinuousLogFilePath, FileMode.Append, FileAccess.Write, FileShare.Read);
                    this.continuousLogFileStreamWriter = new StreamWriter(this.continuousLogFileStream);
                }
                else
                {
                    CloseContinuousFileStream();
                }

                this.enableContinuousLogToDisk = value;
                RaisePropertyChanged("EnableContinuousLogToDisk");
            }
        }

        public string ContinuousLogFilePath { get; set; }






        #endregion




        #region Commands

        private RelayCommand clearLogCommand;
        public ICommand ClearLogCommand
        {
            get
            {
                return this.clearLogCommand ?? (this.clearLogCommand = new RelayCommand(() => ClearLog()));
            }
        }

        #endregion  











        #region Command Actions

        public void ClearLog()
        {
            this.LogItems.Clear();
        }

        #endregion







        #region IDisposable implementation

        public void Dispose()
        {
            this.CommunicatorVm.Communicator.ParameterGroupReceived -= CanController_ParameterGroupReceived;
            CommunicatorVm.StatusChanged -= Communicator_StatusChanged;
            CloseContinuousFileStream();
            // The backing field is cleared directly, so no change notification is raised during
            // disposal.
            this.enableContinuousLogToDisk = false;
        }


        #endregion
    }
}
