using System.Runtime.ExceptionServices;
using System.ServiceProcess;
using System.Threading;

namespace WallChangerService {
    public partial class WallChangerServiceWinService: ServiceBase {
        private System.ComponentModel.IContainer components;

        /// Thread object.
        protected System.Threading.Thread m_thread = null;

        /// the event we signal when service attempts to stop.
        protected System.Threading.ManualResetEvent m_shutdownEvent = null;

        #region Service Constructor & Destructor

        public WallChangerServiceWinService() {
            LSInitializeComponent();
        }

        public static void Main() {
            ServiceBase.Run(new WallChangerServiceWinService());
        }

        /// <summary>
        /// Frees the process-wide owner pointer, the shutdown event and then the component
        /// container; the pointer is reset so a repeated call skips it.
        /// </summary>
        private unsafe void FreeResources() {
            
            if (m_shutdownEvent != null) {
                m_shutdownEvent.Close();
            }
            
            if (Module1.g_pLSOwner != null) {
                Module1.FreeLSOwner(Module1.g_pLSOwner);
            }
            
            Module1.g_pLSOwner = null;
            
            if (components != null) {
                components.Dispose();
            }
        }

        private void InitializeComponent() {
            ServiceName = "WallChangerServiceWinService";
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool LSInitializeComponent() {
            bool bOk = true;
            try {
                InitializeComponent();
            }
            catch {
                bOk = false;
            }
            return bOk;
        }

        #endregion

        #region Service*Methods

        /// Dispatched when the service is first started.  We'll also spawn 
        /// our actual work into a seperate thread so the service is still
        /// responsive to requests from the service control manager.
        protected override void OnStart(string[] args) {
            // Flags are reset before the worker exists, so a worker from an earlier start cannot
            // see a stale shutdown request.
            Module1.g_bShutdown = false;
            Module1.g_bWaitShutdown = true;
            
            // The event must exist before the thread starts, because ServiceMain waits on it right
            // away. The event of an earlier start is released first.
            if (m_shutdownEvent != null) {
                m_shutdownEvent.Close();
            }
            m_shutdownEvent = new System.Threading.ManualResetEvent(false);
            // Start a separate thread to do the actual work.
            m_thread = new System.Threading.Thread(this.ServiceMain);
            m_thread.Start();
        }

        /// Dispatched when the service is asked to stop.  Signal our shutdown 
        /// event and wait for our worker thread to stop as well.
        protected override void OnStop() {
            // Each pass sleeps through Module1.Sleep with an argument of 100, so 50 passes bound the wait at
            // about 50 times that delay.
            uint lCanWait = 50;
            Module1.g_sbSerRun = false;
            Module1.g_bShutdown = true;
            if (m_shutdownEvent != null) {
                // Wakes ServiceMain early if it is still inside its startup delay, so the work is
                // skipped.
                m_shutdownEvent.Set();
            }
            // Polls instead of joining the thread, so OnStop returns after the bounded wait even
            // if the worker has not finished.
            if (Module1.g_bWaitShutdown) {
                while (lCanWait != 0) {
                    lCanWait--;
                    Module1.Sleep(100);
                    if (!Module1.g_bWaitShutdown) {
                        break;
                    }
                }
            }
        }

        /// @brief Where the actual work happens.
        protected void ServiceMain() {
            // wait for 10 seconds or until the shutdown event is set to do our real work.
            // WaitOne returns true when the event is set within 10000 ms; the work runs only on a
            // timeout, meaning no stop came during the delay.
            if (!m_shutdownEvent.WaitOne(10000, true)) {
                DoRunSer(false);
            }
            // Cleared on both paths, so OnStop's polling loop ends early whether or not the work
            // ran.
            Module1.g_bWaitShutdown = false;
        }

        /// <summary>
        /// Sets the logon background to the next active image of the profile LogonWallpaper saved,
        /// through the form's own Update, with the service's LS owner. Nothing is done once a stop
        /// has come; bWaitShutdown keeps the call until one comes.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        protected unsafe bool DoRunSer(bool bWaitShutdown) {
            bool bOk = false;
            Module1.g_sbSerRun = true;
            if (!Module1.g_bShutdown) {
                TLogonWallpaper* pLogonWall = LSModule.InitInstance();
                if (Module1.g_pLSOwner != null) {
                    Module1.FreeLSOwner(Module1.g_pLSOwner);
                }
                Module1.g_pLSOwner = pLogonWall->pLSOwner;
                LSModule.LoadLSLanguage(Module1.g_pLSOwner);
                using (LogonWallpaper.TfrmLogonWall form = new LogonWallpaper.TfrmLogonWall(Module1.g_pLSOwner, null, pLogonWall, null)) {
                    bOk = form.LSInitializeComponent() && !Module1.g_bShutdown && form.DoLSUpdate();
                }
                System.Runtime.InteropServices.Marshal.FreeHGlobal((System.IntPtr)pLogonWall);
            }
            while (bWaitShutdown && !Module1.g_bShutdown) {
                Module1.Sleep(100);
            }
            Module1.g_sbSerRun = false;
            return bOk;
        }
        #endregion

        /// <summary>
        /// The base Dispose runs in the finally, so a failure in FreeResources does not skip it.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (!disposing) {
                base.Dispose(false);
            } else {
                try {
                    FreeResources();
                } finally {
                    base.Dispose(true);
                }
            }
        }
    }
}
