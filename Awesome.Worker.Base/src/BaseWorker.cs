/*
 * Runs a subclass's Elapsed work repeatedly on the thread pool, pausing the given interval between
 * passes, until Stop or Dispose is called. Start hands Execute to a Polly retry policy that
 * repeats it, and the two flags decide both whether a pass runs and whether the loop continues.
 */
using System;
using Polly;
using Polly.Retry;
using System.Threading.Tasks;
using Serilog;

namespace Awesome.Worker.Base {
    public abstract class BaseWorker : IDisposable {
        private bool _disposed;

        private bool _stoped;

        private readonly TimeSpan _interval;

        private readonly string _name;

        private readonly AsyncRetryPolicy<bool> _retryPolicy;

        public ILogger Logger { get; private set; }

        protected BaseWorker(
            string name,
            TimeSpan interval,
            bool isRunOnInitialization = false,
            ILogger logger = null) {
            _name = name;
            Logger = logger;
            _interval = interval;
            _disposed = false;
            _stoped = true;
            // The predicate ignores the returned bool, so passes that succeed and passes that fail
            // both repeat after the interval; the loop ends only when a result arrives after the
            // worker was stopped or disposed.
            _retryPolicy = Policy
                .HandleResult<bool>(_ => !_disposed && !_stoped)
                .WaitAndRetryForeverAsync(item => interval);

            if (isRunOnInitialization) Start();
        }

        /// <summary>
        ///     Start worker.
        /// </summary>
        public void Start() {
            if (_disposed || !_stoped) return;
            _stoped = false;
            // The task is not awaited, so Start returns at once while the loop runs in the
            // background.
            _retryPolicy.ExecuteAsync(() => Execute());
            Logger?.Information("Worker {Name} started with interval: {Interval}", _name, _interval);
        }

        /// <summary>
        ///     Stop worker.
        /// </summary>
        public void Stop() {
            if (_disposed || _stoped) return;
            // The running Elapsed call and any pending wait are not cancelled; the next pass sees
            // the flag, returns false and the loop ends.
            _stoped = true;
            Logger?.Information("Worker {Name} stoped", _name);
        }

        /// <summary>
        ///     Dispose worker.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Execute method.
        /// </summary>
        private Task<bool> Execute() =>
            Task.Run(() => {
                if (_disposed || _stoped) return false;
                try {
                    Elapsed();
                    return true;
                } catch (Exception ex) {
                    Logger?.Error(ex, "Worker {Name} return exception: {ErrorName}", _name, ex.Message);
                    return false;
                }
            });

        /// <summary>
        ///     Worker method.
        /// </summary>
        public abstract void Elapsed();

        /// <summary>
        ///     Dispose worker.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (_disposed) return;
            // Disposing only sets the flags, which halts the loop the same way Stop does.
            _stoped = true;
            _disposed = true;
        }

        /// <summary>
        ///     Dispose worker.
        /// </summary>
        ~BaseWorker() {
            Dispose(false);
        }
    }
}
