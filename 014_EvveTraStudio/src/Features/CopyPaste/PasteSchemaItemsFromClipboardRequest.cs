namespace EvveTra.Studio.Features.CopyPaste
{
    /// <summary>
    /// Asks the active schema designer to paste the clipboard's schema items, at the last
    /// context-menu position when that is set, else at the default start position.
    /// </summary>
    public class PasteSchemaItemsFromClipboardRequest
    {
        public bool PasteAtLastContextMenuMousePosition { get; set; }
    }
}
