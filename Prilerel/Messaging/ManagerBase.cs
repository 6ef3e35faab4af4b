#region Using Directives
using System.Threading;
#endregion

namespace Prilerel.Messaging
{
    /// <summary>
    /// Runs DoWork on a worker thread, woken by an event, or marks itself running on the caller's
    /// thread when not threaded.
    /// </summary>
    public class ManagerBase
    {
        #region Members

        private string m_managerName;

        protected bool m_threaded;
        protected bool m_terminate;
        protected bool m_terminated;
        protected bool m_running;
        protected Thread m_thread;
        protected AutoResetEvent m_arEvent;

        private int m_threadAfinity;
        protected int m_threadID = -1;

        #endregion

        #region Properties

        public string Name
        {
            get { return m_managerName; }
        }

        public int ThreadAfinity
        {
            get { return m_threadAfinity; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// afinity_xbox is the processor index passed to SetProcessorAffinity when the thread
        /// starts.
        /// </summary>
        public ManagerBase(string name, bool threaded, int afinity_xbox)
        {
            m_threadAfinity = afinity_xbox;

            m_threaded = threaded;
            m_managerName = name;
        }

        #endregion

        public void StartManager(bool startSignalled)
        {
            // A second start does not create another thread; it can only wake the existing one.
            if (m_running)
            {
                if (m_arEvent != null)
                {
                    if (startSignalled)
                        m_arEvent.Set();
                }
                return;
            }

            if (!m_threaded)
            {
                m_thread = Thread.CurrentThread;
            }
            else
            {
                m_terminate = false;
                // With startSignalled true, the first wait returns at once and work begins without
                // a separate wake-up.
                m_arEvent = new AutoResetEvent(startSignalled);
                m_thread = new Thread(new ThreadStart(Run));
                m_thread.Start();

            }

            m_running = true;
        }

        public virtual void StopManager()
        {
            if (m_threaded && m_running)
            {
                m_terminate = true;

                m_arEvent.Set();
                // The worker waits at most 500 ms between checks, so a one-second join normally
                // lets it finish. If it does not, it is aborted.
                m_thread.Join(1000);

                // .NET has no Thread.Abort: the worker ends itself at its next m_terminate check.
                if (!m_terminated)
                    m_thread.IsBackground = true;
            }
            else
                m_running = false;
        }

        #region Main Worker Thread



        private void Run()
        {
            // Run keeps looping while DoWork returns true, with a 1 ms sleep between calls. When
            // DoWork returns false it waits for the event, or up to 500 ms.
            // Thread.SetProcessorAffinity(m_threadAfinity) pinned the worker to an Xbox 360 hardware
            // thread; desktop .NET has no such call, and the OS places the thread.

            // Get thread ID
            m_threadID = Thread.CurrentThread.ManagedThreadId;

            // Process kernal requests
            while (!m_terminate)
            {
                // Wait for OS work event
                m_arEvent.WaitOne(500);

                // Process WORK loop
                while (!m_terminate && DoWork())
                    // do work
                    Thread.Sleep(1);
            }

            // Set as finished
            m_terminated = true;
            m_running = false;
        }

        /// <summary>
        /// The default returns false, so a worker that does not override this only waits for
        /// events.
        /// </summary>
        protected virtual bool DoWork()
        {
            return false;
        }


        #endregion
    }
}
