using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace FENRELIX
{
    /// <summary>
    /// Routes failed asserts to whoever listens on Assert (the game shows its assert dialog). Init
    /// also adds a trace listener, so System.Diagnostics asserts and Trace.Fail take the same
    /// route. With no listener the failure is only logged.
    /// </summary>
    public sealed class AssertHandler
    {
        public delegate void AssertEventHandler(string message, string detailMessage, StackTrace stackTrace);

        public static AssertHandler Instance { get; private set; }

        public event AssertEventHandler Assert;

        [ThreadStatic]
        private static bool t_reporting;

        private AssertHandler()
        {
        }

        /// <summary>
        /// Safe to call more than once; later calls keep the first handler and its listeners.
        /// </summary>
        public static void Init()
        {
            if (Instance != null)
            {
                return;
            }
            Instance = new AssertHandler();
            Trace.Listeners.Add(new AssertTraceListener());
        }

        /// <summary>
        /// Reports a failure. The stack trace starts at the code that asserted, not inside the
        /// assert helpers. An assert raised while one is being shown on the same thread is only
        /// logged.
        /// </summary>
        [DebuggerHidden]
        public static void Report(string message, string detailMessage)
        {
            StackTrace stackTrace = CallerStackTrace();
            Log.Error("ASSERT: {0} {1}\n{2}", message, detailMessage ?? string.Empty, stackTrace);
            AssertEventHandler handler = Instance != null ? Instance.Assert : null;
            if (handler == null || t_reporting)
            {
                return;
            }
            t_reporting = true;
            try
            {
                handler(message, detailMessage ?? string.Empty, stackTrace);
            }
            finally
            {
                t_reporting = false;
            }
        }

        private static readonly HashSet<Type> s_helperTypes = new HashSet<Type>
        {
            typeof(AssertHandler), typeof(AssertTraceListener), typeof(FENRELIX.Assert), typeof(Debug), typeof(Code.Validate),
        };

        private static StackTrace CallerStackTrace()
        {
            var full = new StackTrace(true);
            int skip = 0;
            while (skip < full.FrameCount - 1)
            {
                Type type = full.GetFrame(skip).GetMethod()?.DeclaringType;
                bool helper = type != null && (s_helperTypes.Contains(type) || type.Namespace == "System.Diagnostics");
                if (!helper)
                {
                    break;
                }
                skip++;
            }
            return new StackTrace(skip, true);
        }

        private sealed class AssertTraceListener : TraceListener
        {
            public AssertTraceListener()
                : base("AssertHandler")
            {
            }

            public override void Fail(string message, string detailMessage)
            {
                Report(message, detailMessage);
            }

            public override void Fail(string message)
            {
                Report(message, null);
            }

            public override void Write(string message)
            {
            }

            public override void WriteLine(string message)
            {
            }
        }
    }
}
