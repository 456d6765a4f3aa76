namespace Pepe.Interfaces
{
    /// <summary>
    /// Generic post processor interface
    /// </summary>
    public interface IPostProcessor
    {
        /// <summary>
        /// Processes every variant from its input and writes the result.
        /// </summary>
        void Execute();
    }
}
