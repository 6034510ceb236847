/*
 * Creates a standard unit from a request and records it in firmware. Execute runs four steps in a
 * fixed order: it builds the model from the request's info and unit, adds a view model of it to
 * the firmware's standard units, saves the firmware through the request's export service, and
 * sends StandardUnitCreatedMessage.
 */
using EvveTra.Studio.Core.AutoMapper;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using EvveTra.Studio.Services;
using EvveTra.Studio.ViewModels;
using GalaSoft.MvvmLight.Messaging;

namespace EvveTra.Studio.Features.ProjectExplorer;

public class CreateStandardUnitData
{
    public UnitViewModel Unit { get; set; }

    public FirmwareViewModel Firmware { get; set; }

    public FirmwareExportService FirmwareExportService { get; set; }
}

public class CreateStandardUnitCommand : Command
{
    private readonly IMessenger _messenger;

    /// <summary>
    /// Set by CreateStandardUnit and read by AddStandardUnitToFirmware, so those two steps must
    /// keep their order.
    /// </summary>
    private StandardUnit _standardUnit;

    public CreateStandardUnitRequest Request { get; set; }

    public CreateStandardUnitCommand(CreateStandardUnitRequest request, IMessenger messenger)
    {
        _messenger = messenger;
        Request = request;
    }

    public override void Execute()
    {
        CreateStandardUnit();
        AddStandardUnitToFirmware();
        PersistChanges();
        NotifyCreation();
    }

    private void CreateStandardUnit()
    {
        // The nested initializer only sets Name on the Unit the new StandardUnit already holds; it
        // does not replace it.
        _standardUnit = new StandardUnit(
            Request.NewStandardUnitInfo.VariantNumber,
            Request.NewStandardUnitInfo.ArticleNumber,
            Request.NewStandardUnitInfo.ModelName,
            Request.NewStandardUnitInfo.AddableInProjects,
            Request.Unit.Model,
            Request.NewStandardUnitInfo.HardwareMatchSettings.MapTo<StandardUnit.HardwareMatchSetting>())
        {
            Unit =
            {
                Name = Request.NewStandardUnitInfo.UnitName
            }
        };
    }

    private void AddStandardUnitToFirmware()
    {
        Request.Firmware.StandardUnits.Add(new StandardUnitViewModel(_standardUnit));
    }

    private void PersistChanges()
    {
        // Saving happens after the view model is added, so the saved firmware includes the new
        // standard unit.
        Request.FirmwareExportService.SaveFirmware(Request.Firmware.firmware);
    }

    private void NotifyCreation()
    {
        _messenger.Send(new StandardUnitCreatedMessage());
    }
}
