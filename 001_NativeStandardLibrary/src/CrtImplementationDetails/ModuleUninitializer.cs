/*
 * Runs registered cleanup handlers when the application domain unloads or the process exits. One
 * instance, created by the static constructor, hooks both events to SingletonDomainUnload.
 * AddHandler pushes handlers onto the inherited Stack under a shared lock, and the unload method
 * walks that stack under the same lock, so the handler added last runs first. Handlers are never
 * popped, so if both events fire, the handlers run again.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace CrtImplementationDetails
{
    internal class ModuleUninitializer : Stack
    {
        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler eventHandler = new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += eventHandler;
            AppDomain.CurrentDomain.ProcessExit += eventHandler;
        }

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // The lock is entered through the ref lockTaken overload, so the finally block releases
                // it only if it was actually taken, even when an asynchronous exception occurs.
                Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                // The handler is prepared at registration, so it is ready before the constrained
                // unload path calls it.
                RuntimeHelpers.PrepareDelegate(handler);
                base.Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(ModuleUninitializer.@lock);
                }
            }
        }

        [SecurityCritical, PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                IEnumerator enumerator = base.GetEnumerator();
                try
                {
                    // If a handler throws, the handlers below it are skipped and the exception
                    // leaves this method after the enumerator is disposed and the lock released.
                    while (enumerator.MoveNext())
                    {
                        EventHandler eventHandler = (EventHandler)enumerator.Current;
                        eventHandler(source, arguments);
                    }
                }
                finally
                {
                    (enumerator as IDisposable)?.Dispose();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(ModuleUninitializer.@lock);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock object is created in the same static constructor as the singleton, so
            // AddHandler always has a lock to enter.
            ModuleUninitializer.@lock = new object();
            ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
        }

        private static object @lock;

        internal static ModuleUninitializer _ModuleUninitializer;
    }
}
