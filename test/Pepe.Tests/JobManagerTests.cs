/*
 * Checks that JobManager, even when limited to one thread, still runs every job after one of them
 * throws, and then reports that one error inside an AggregateException.
 */
using System;
using System.Collections.Generic;
using Pisces.Processing.Utility;
using Xunit;

namespace Pepe.Tests
{
    /// <summary>
    /// Jobs run in parallel and a failed job's error
    /// </summary>
    public class JobManagerTests
    {
        [Fact]
        public void ErrorIsPassedOnAfterOtherJobsRan()
        {
            var ran = new List<int>();
            // The failing job is first in the list; the three counting jobs after it show that the
            // run continues past the error, and the lock guards the shared list.
            var jobs = new List<IJob> { new GenericJob(() => { throw new InvalidOperationException("job failed"); }) };
            for (var i = 0; i < 3; i++)
            {
                var job = i;
                jobs.Add(new GenericJob(() => { lock (ran) { ran.Add(job); } }));
            }

            var error = Assert.Throws<AggregateException>(() => new JobManager(1).Process(jobs));

            Assert.Equal("job failed", Assert.Single(error.InnerExceptions).Message);
            Assert.Equal(3, ran.Count);
        }
    }
}
