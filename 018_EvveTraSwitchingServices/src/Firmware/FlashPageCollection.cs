/*
 * Keeps flash pages in insertion order and derives the address span and byte size of the pages
 * that hold data.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Nmea2000.Pgns.EvveTra;

namespace EvveTra.Switching.Services.Firmware;

public class FlashPageCollection
{
    private readonly List<FlashPage> _flashPages = new List<FlashPage>();

    public IEnumerable<FlashPage> FlashPages => _flashPages;

    public IEnumerable<FlashPage> FlashPagesWithData => _flashPages.Where(fp => fp.IsDataInitialized);

    /// <summary>
    /// StartAddress and StopAddress throw InvalidOperationException when no page holds data,
    /// because First and Last need at least one.
    /// </summary>
    public uint StartAddress => FlashPagesWithData.OrderBy(fp => fp.StartAddress).First().StartAddress;
    public uint StopAddress => FlashPagesWithData.OrderBy(fp => fp.StopAddress).Last().StopAddress;

    public uint FlashDataSize => (uint)FlashPagesWithData.Count() * FlashPage.FlashPageSize;

    public void AddFlashPage(FlashPage flashPage)
    {
        _flashPages.Add(flashPage);
    }
}
