using System;
using System.Threading.Tasks;
using System.Windows.Input;
using EvveTra.Studio.Services;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Windows.Core.Commands;
using EvveTra.Windows.Core.DialogService;
using FileService.Contract.Dtos;
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.ViewModels
{
    /// <summary>
    /// The dialog around the file browser: picks a project to open, or the place (local file or
    /// cloud node) to save the settings' content to, which is written before the dialog closes.
    /// </summary>
    public class SelectFileDialogViewModel : ViewModelBase, IDialogViewModel
    {
        private readonly FileBrowserSettings _settings;

        public event DialogCloseRequested CloseRequested;

        public SelectFileDialogViewModel(FileBrowserViewModel fileBrowserViewModel, FileBrowserSettings settings, ProjectManager projectManager)
        {
            FileBrowserViewModel = fileBrowserViewModel;
            _settings = settings;
            FileBrowserViewModel.Settings = settings;
            FileBrowserViewModel.SelectedLocalFilePath = null;
            FileBrowserViewModel.FileSelected += FileBrowserViewModel_FileSelected;
            OkCommand = new AsyncCommand(() => Select(false));
            CancelCommand = new RelayCommand(() => Close(false));
        }

        public FileBrowserViewModel FileBrowserViewModel { get; }

        public string Title => FileBrowserViewModel.IsSaveFileBrowserType ? MainWindowRes.MenuItemSaveProjectAsText : MainWindowRes.MenuItemOpenProjectText;

        public bool? DialogResult { get; private set; }

        public SelectFileDialogResult SelectFileDialogResult { get; } = new SelectFileDialogResult();

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// The browser is shared: a dialog closed by its window (not by OK or Cancel) is still
        /// subscribed, and leaves the selection to the dialog whose settings the browser now has.
        /// </summary>
        private async void FileBrowserViewModel_FileSelected(bool isLocalFile)
        {
            if (FileBrowserViewModel.Settings != _settings)
            {
                return;
            }

            await Select(isLocalFile);
        }

        private async Task Select(bool isLocalFile)
        {
            if (isLocalFile)
            {
                if (FileBrowserViewModel.IsSaveFileBrowserType)
                {
                    FileBrowserViewModel.AddContentToSelectedLocalFile();
                }

                SelectFileDialogResult.SelectedLocalFilePath = FileBrowserViewModel.SelectedLocalFilePath;
                Close(true);
                return;
            }

            NodeResponseDto node;
            if (FileBrowserViewModel.IsSaveFileBrowserType)
            {
                // Null when the browser could not save (it shows why).
                node = await FileBrowserViewModel.AddContentToSelectedNode();
            }
            else
            {
                node = FileBrowserViewModel.SelectedNode?.Dto;
            }

            if (node == null)
            {
                return;
            }

            SelectFileDialogResult.SelectedNode = node;
            Close(true);
        }

        private void Close(bool result)
        {
            FileBrowserViewModel.FileSelected -= FileBrowserViewModel_FileSelected;
            DialogResult = result;
            CloseRequested?.Invoke(this);
        }
    }

    public class SelectFileDialogResult
    {
        public string SelectedLocalFilePath { get; set; }

        public NodeResponseDto SelectedNode { get; set; }
    }
}
