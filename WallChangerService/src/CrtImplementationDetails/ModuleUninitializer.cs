/*
 * Collects event handlers on a stack and runs them when the application domain unloads or the
 * process exits. The static constructor creates the lock and then the single instance, and that
 * instance subscribes its unload method to both events. AddHandler pushes handlers under the
 * shared lock. The unload method walks the stack under the same lock, so the most recently added
 * handler runs first.
 */
using System;
using System.Collections;
using System.Security;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Runtime.ConstrainedExecution;

namespace CrtImplementationDetails {
    internal class ModuleUninitializer: System.Collections.Stack {
        /// <summary>
        /// AddHandler and SingletonDomainUnload both lock this object, so a handler cannot be
        /// pushed while the stack is being walked.
        /// </summary>
        private static object @lock;

        internal static ModuleUninitializer _ModuleUninitializer;

        [System.Security.SecuritySafeCritical]
        internal void AddHandler(System.EventHandler handler) {
            bool bFlag = false;
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                // Enter sets bFlag only once the lock is held, so the finally block releases the
                // lock only if it was taken.
                System.Threading.Monitor.Enter(@lock, ref bFlag);
                // Prepares the handler ahead of time so it can be called from the prepared unload
                // path.
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            } finally {
                if (bFlag) {
                    System.Threading.Monitor.Exit(@lock);
                }
            }
        }

        [System.Security.SecurityCritical]
        static ModuleUninitializer() {
            @lock = new Object();
            // The lock is assigned first because the handler subscribed by this constructor locks
            // it whenever either event is raised.
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [System.Security.SecuritySafeCritical]
        private ModuleUninitializer() {
            System.EventHandler handler = new System.EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [System.Security.SecurityCritical]
        [System.Runtime.ConstrainedExecution.PrePrepareMethod]
        private void SingletonDomainUnload(object source, System.EventArgs arguments) {
            bool bFlag = false;
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                System.Threading.Monitor.Enter(@lock, ref bFlag);
                
                System.Collections.IEnumerator enumerator = this.GetEnumerator();
                try {
                    // Stack enumeration starts at the top, so handlers run in reverse order of
                    // registration, and an exception from one handler skips the rest.
                    while (enumerator.MoveNext()) {
                        ((System.EventHandler)enumerator.Current).Invoke(source, arguments);
                    }
                } finally {
                    System.IDisposable disposable = enumerator as System.IDisposable;
                    if (disposable != null) {
                        disposable.Dispose();
                    }
                }
            } finally {
                if (bFlag) {
                    System.Threading.Monitor.Exit(@lock);
                }
            }
        }
    }
}
