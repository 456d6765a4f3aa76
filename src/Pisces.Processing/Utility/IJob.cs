namespace Pisces.Processing.Utility
{
    /// <summary>
    /// A unit of work run by the JobManager
    /// </summary>
    public interface IJob
    {
        /// <summary>
        /// A thrown exception is collected by JobManager, and the other jobs still run.
        /// </summary>
        void Execute();
    }
}
