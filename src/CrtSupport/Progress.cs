/*
 * Defines start-up state enums and module-load exceptions, and a registry that runs cleanup
 * handlers in reverse order of registration. AddHandler pushes each handler onto one shared stack
 * under that stack's lock, and subscribes Uninitialize to DomainUnload and ProcessExit whenever
 * the stack was empty; Uninitialize pops and calls handlers until none remain.
 */
using System;
using System.Collections.Generic;

namespace CrtSupport;

// The C++ runtime's managed start-up support that the module's own helpers call.

internal class Progress
{
    internal enum State
    {
        NotStarted,
        Started,
        Finished,
    }
}

internal enum __enative_startup_state
{
    __uninitialized,
    __initializing,
    __initialized,
}

internal class ThisModule
{
}

[Serializable]
internal class ModuleLoadException : Exception
{
    public ModuleLoadException(string message)
        : base(message)
    {
    }

    public ModuleLoadException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

[Serializable]
internal class ModuleLoadExceptionHandlerException : ModuleLoadException
{
    public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
        : base(message, innerException)
    {
        NestedException = nestedException;
    }

    public Exception NestedException { get; }
}

internal class ModuleUninitializer
{
    // Runs the registered handlers, last first, when the domain unloads or the process exits.
    internal static class _ModuleUninitializer
    {
        private static readonly Stack<EventHandler> handlers = new Stack<EventHandler>();

        internal static void AddHandler(EventHandler handler)
        {
            lock (handlers)
            {
                if (handlers.Count == 0)
                {
                    // Either event may come first; once one has drained the stack, the other finds
                    // it empty unless handlers were added since.
                    AppDomain.CurrentDomain.DomainUnload += Uninitialize;
                    AppDomain.CurrentDomain.ProcessExit += Uninitialize;
                }
                handlers.Push(handler);
            }
        }

        private static void Uninitialize(object source, EventArgs arguments)
        {
            lock (handlers)
            {
                while (handlers.Count != 0)
                {
                    // Each handler is popped before it runs; one that throws ends the loop and
                    // leaves the rest on the stack.
                    handlers.Pop()(source, arguments);
                }
            }
        }
    }
}
