using System;

namespace Pisces.Processing.Utility
{
    /// <summary>
    /// Job that runs the action it is given
    /// </summary>
    public class GenericJob : IJob
    {
        private readonly Action _action;

        public GenericJob(Action action)
        {
            _action = action;
        }

        public void Execute()
        {
            // Exceptions from the action are not caught here; JobManager collects them.
            _action();
        }
    }
}
