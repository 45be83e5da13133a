/*
 * Runs an abstract asynchronous step over and over, waiting a fixed interval after each step
 * finishes, until it is stopped. Each round creates a one-shot timer whose handler runs the step
 * on the thread pool and then schedules the next round.
 */
using System;
using System.Timers;
using System.Threading.Tasks;

namespace Talretor.Util.Timers
{
    public abstract class StepTimer
    {
        public StepTimer()
        {
        }

        private Timer Timer { get; set; }
        private double Timeout { get; set; }
        private bool Stopped { get; set; }

        public void Start(double timeout)
        {
            Guard.AgainstZeroOrNegative(timeout, "timeout");

            Stopped = false;
            Timeout = timeout;
            Next();
        }

        protected abstract Task PerformHandle();

        private void Next()
        {
            if (Stopped) {
                return;
            }
            Timer = new Timer();
            // The timer fires only once, so the next wait starts only after PerformHandle
            // completes and steps do not overlap.
            Timer.AutoReset = false;
            Timer.Interval = Timeout;
            Timer.Elapsed += Handle;
            Timer.Start();
        }

        private void Handle(Object o, ElapsedEventArgs e)
        {
            Task.Run(async () =>
                     {
                         try {
                             await PerformHandle();
                         } finally {
                             // Because this call sits in finally, a step that throws still
                             // schedules the next round. Next creates no new timer once Stopped is
                             // set.
                             Next();
                         }
                     });
        }

        public void Stop()
        {
            if (Timer != null) {
                Timer.Stop();
            }
            Stopped = true;
        }
    }
}
