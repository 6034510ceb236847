/*
 * Exposes a concurrency value as a string that can be read and written.
 */
namespace EvveTra.Infrastructure.Http.Core {
    public interface IConcurrency
    {
        string Concurrency { get; set; }
    }
}
