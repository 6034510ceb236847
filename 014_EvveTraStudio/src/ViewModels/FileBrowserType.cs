namespace EvveTra.Studio.ViewModels
{
    /// <summary>
    /// What the file browser is opened for; OpenFile is the default.
    /// </summary>
    public enum FileBrowserType
    {
        OpenFile,
        SaveFile
    }

    /// <summary>
    /// The user chose a file: a local one (true) or a cloud node (false).
    /// </summary>
    public delegate void FileSelectedDelegate(bool isLocalFile);
}
