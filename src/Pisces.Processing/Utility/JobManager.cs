using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pisces.Processing.Utility
{
    /// <summary>
    /// Runs jobs in parallel, at most maxThreads at once (no cap when it is 0 or less)
    /// </summary>
    public class JobManager
    {
        private readonly int _maxThreads;

        public JobManager(int maxThreads)
        {
            _maxThreads = maxThreads;
        }

        /// <summary>
        /// Runs every job to its end, then throws the errors of the jobs that failed
        /// </summary>
        public void Process(List<IJob> jobs)
        {
            var errors = new ConcurrentQueue<Exception>();
            // -1 means no limit to Parallel.ForEach, so 0 or a negative count never asks for zero
            // threads.
            var options = new ParallelOptions { MaxDegreeOfParallelism = _maxThreads > 0 ? _maxThreads : -1 };

            Parallel.ForEach(jobs, options, job =>
            {
                try
                {
                    job.Execute();
                }
                catch (Exception ex)
                {
                    errors.Enqueue(ex);
                }
            });

            // Checked only after every job has ended, so one failing job never stops the others.
            if (!errors.IsEmpty)
            {
                throw new AggregateException(errors);
            }
        }
    }
}
