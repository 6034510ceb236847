using System;

namespace EvveTra.Switching.Services
{
    /// <summary>
    /// Base class for service state implementations. supports step progress reports
    /// </summary>
    /// <typeparam name="T">An enum describing the steps this service should execute</typeparam>
    public abstract class ServiceStateBase<T> where T : struct, IConvertible
    {
        /// <summary>
        /// The current step
        /// </summary>
        public virtual T Step { get; set; }

        /// <summary>
        /// Progress towards the completion of the current step
        /// </summary>
        public virtual int StepProgress { get; set; } = 0;

        /// <summary>
        /// Step and progress together, as "Step X, Progress N".
        /// </summary>
        public override string ToString()
        {
            return $"Step {Step}, Progress {StepProgress}";
        }

    }
}
