namespace EvveTra.Can.J1939
{
    /// <summary>
    /// Currently adds nothing beyond the communicator options.
    /// </summary>
    public class J1939CompabilityControllerOptions : J1939CompabilityCommunicatorOptions
    {
       
    }
}
