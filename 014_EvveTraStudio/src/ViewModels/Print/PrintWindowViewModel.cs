/*
 * Backs a print dialog. The constructor adds one checked tab for each distinct schema designer,
 * ordered by schema sort order, and three checked attachment options. Print is enabled while at
 * least one tab or attachment is checked. Print may first ask for confirmation when portals are
 * not expanded. It then sends a PrintSchemaRequest with the checked attachments and the designers
 * of the checked tabs, and closes the window through CloseWindowCalled.
 */
namespace EvveTra.Studio.ViewModels.Print
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using EvveTra.Studio.Messages;
    using EvveTra.Windows.Core.Commands;
    using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;

    public class PrintWindowViewModel : ViewModelBase
    {
        private bool _printPagination;

        public PrintWindowViewModel(ProjectViewModel project)
        {
            Project = project;

            SchemaTabList = new List<SchemaTab>();

            // Distinct drops repeated designer entries before ordering. Each tab label shows the
            // sort order in brackets, for example a schema "Main" with sort order 2 becomes "Main
            // [2]".
            foreach (var schemaDesignerViewModel in project.SchemaDesigners.Distinct().OrderBy(s => s.Schema.SortOrder))
            {
                SchemaTabList.Add(new SchemaTab
                {
                    SchemaId = schemaDesignerViewModel.SchemaId,
                    SchemaName = $"{schemaDesignerViewModel.Schema.Name} [{schemaDesignerViewModel.Schema.SortOrder}]",
                    IsChecked = true
                });
            }

            // These three options cover every TypeOfSchemaAttachment case that SchemaAttachment
            // can name, and each one starts checked.
            SchemaAttachmentList = new List<SchemaAttachment>
            {
                new SchemaAttachment(TypeOfSchemaAttachment.ComponentSettings),
                new SchemaAttachment(TypeOfSchemaAttachment.GeneralProjectInformation),
                new SchemaAttachment(TypeOfSchemaAttachment.UnitAndChannelSettings),
            };
        }

        private ProjectViewModel Project { get; set; }
        public List<SchemaTab> SchemaTabList { get; set; }

        public List<SchemaAttachment> SchemaAttachmentList { get; set; }

        public bool PrintPagination
        {
            get => _printPagination;
            set
            {
                _printPagination = value;
                RaisePropertyChanged(() => PrintPagination);
            }
        }

        public bool PrintIsEnabled
        {
            get
            {
                // Returns true if any attachment is checked. Otherwise it returns true only when
                // some tab is checked, so both lists fully unchecked gives false.
                if (!SchemaAttachmentList.Any(a => a.IsChecked))
                {
                    return SchemaTabList.Any(t => t.IsChecked);
                }

                return true;
            }
        }

        private RelayCommand printCommand;

        public ICommand PrintCommand
        {
            get
            {
                if (printCommand == null)
                {
                    // The command is created on first read, so the same instance is returned every
                    // time, and its CanExecute follows PrintIsEnabled.
                    printCommand = new RelayCommand(Print, () => PrintIsEnabled);
                }

                return printCommand;
            }
        }

        public void Print()
        {
            // Asks only when the project has portals that are not expanded. The dialog defaults to
            // No, and any answer other than Yes returns without sending the request or closing the
            // window.
            if (!Project.Project.ExpandedPortals && Project.Portals.Count > 0)
            {
                var expandResult = WpfMessageBox.Create("Du har inte expanderat portaler i schemat. För att göra utskriften tydligare bör du avbryta utskriften och expandera portalerna innan du skriver ut igen. Är du säker på att du vill fortsätta skriva ut?", "",
                    WpfMessageBoxButton.YesNo, WpfMessageBoxImage.Question, WpfMessageBoxResult.No);

                var expandPrintClicked = WpfMessageBox.Show(expandResult);
                if (expandPrintClicked != WpfMessageBoxResult.Yes)
                {
                    return;
                }
            }

            var request = new PrintSchemaRequest()
            {
                Project = Project,
                AttachGeneralProjectInformation = SchemaAttachmentList.Any(a => a.IsChecked && a.Id == TypeOfSchemaAttachment.GeneralProjectInformation),
                AttachUnitAndChannelSettings = SchemaAttachmentList.Any(a => a.IsChecked && a.Id == TypeOfSchemaAttachment.UnitAndChannelSettings),
                AttachComponentSettings = SchemaAttachmentList.Any(a => a.IsChecked && a.Id == TypeOfSchemaAttachment.ComponentSettings),
                PrintPagination = PrintPagination,
                SelectedSchemaDesigners = new List<SchemaDesignerViewModel>()
            };
            
            foreach (var tab in SchemaTabList)
            {
                if (tab.IsChecked)
                {
                    // Each checked tab is matched to its designer by SchemaId. FirstOrDefault
                    // yields null when no designer has that id.
                    request.SelectedSchemaDesigners.Add(Project.SchemaDesigners.FirstOrDefault(p => p.SchemaId == tab.SchemaId));
                }
            }
          
            // The request is sent before the window closes.
            this.SendMessage(request);
            CloseWindow();

        }

        public event Action CloseWindowCalled;
        
        private RelayCommand _closeWindowCommand;
        public ICommand CloseWindowCommand
        {
            get
            {
                if (_closeWindowCommand == null)
                {
                    _closeWindowCommand = new RelayCommand(() => CloseWindow(), () => true);
                }
                return _closeWindowCommand;
            }
        }

        public void CloseWindow()
        {
            // The event is invoked without a null check, so a handler must be subscribed before
            // Print or the close command runs.
            CloseWindowCalled();
        }
    }
}
