namespace EvveTra.Can.Messaging
{
    /// <summary>
    /// Can be implemented on parameter groups that can handle many Pgns, for instance a "ControlSystemState" could either be a Import, Export or Total
    /// if this interface is implemented the AttributeParameterGroupFactory will call Set PGN for the parameter group after creation
    /// </summary>
  public interface IMultiplePgnSupport
  {
    /// <summary>
    /// Called by the factory only when the created instance reports a pgn different from the
    /// frame's.
    /// </summary>
    void SetPgn(int pgn);
  }
}
