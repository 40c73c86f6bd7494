/*
 * Checks that a BaseWorker keeps calling Elapsed at its interval even after the first call throws.
 * It also checks that Stop and Dispose each halt further calls.
 */
using System;
using System.Threading;
using Awesome.Worker.Base;
using Xunit;

namespace Plugin.AutoClosing.Tests
{
    public class BaseWorkerTests
    {
        private class CountingWorker : BaseWorker
        {
            public CountingWorker() : base("CountingWorker", TimeSpan.FromMilliseconds(20), true)
            {
            }

            public int Count;

            public override void Elapsed()
            {
                // Elapsed runs apart from the test thread, which reads Count, so the increment is
                // atomic. Only the first call sees 1 and throws.
                if (Interlocked.Increment(ref Count) == 1)
                    throw new InvalidOperationException("first run fails");
            }
        }

        [Fact]
        public void RunsElapsedAtItsIntervalPastAFailureUntilStoppedOrDisposed()
        {
            foreach (var halt in new Action<BaseWorker>[] { worker => worker.Stop(), worker => worker.Dispose() })
            {
                var worker = new CountingWorker();
                // Reaching 3 within five seconds proves at least two runs came after the failed
                // first one.
                Assert.True(SpinWait.SpinUntil(() => worker.Count >= 3, 5000));
                halt(worker);
                // The pause lets a run already under way finish before the baseline is taken. The
                // next 200 ms span about ten intervals, and no count may be added in them.
                Thread.Sleep(100);
                var count = worker.Count;
                Thread.Sleep(200);
                Assert.Equal(count, worker.Count);
            }
        }
    }
}
