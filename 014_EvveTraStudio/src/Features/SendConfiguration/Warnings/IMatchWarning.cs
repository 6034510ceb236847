namespace EvveTra.Studio.Features.SendConfiguration.Warnings
{
    /// <summary>
    /// One check of the matching between the project's units and the units on the bus; Evaluate
    /// sets IsActive and Text.
    /// </summary>
    public interface IMatchWarning
    {
        MatchWarningLevel Level { get; }

        string Text { get; }

        bool IsActive { get; }

        void Evaluate();
    }
}
