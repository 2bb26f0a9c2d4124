/*
 * Creates threads without starting them and logs each creation through LogWriter.LogSystem, with
 * the creator's and the new thread's IDs and the creating call stack.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Utilities
{
	public static class ThreadFactory
	{
		public static Thread CreateThread(ThreadStart threadStart)
		{
			var thread = new Thread(threadStart);
			LogThreadCreated(thread);
			return thread;
		}

		private static void LogThreadCreated(Thread thread)
		{
			// Skipping two frames drops LogThreadCreated and CreateThread, so the trace starts at
			// the code that asked for the thread.
			var stackTrace = new StackTrace(2, true);
			string message = "Created new thread. Creator thread ID: " + Thread.CurrentThread.ManagedThreadId +
				", Newly created thread ID: " + thread.ManagedThreadId +
				", Creation code stack trace:" + Environment.NewLine +
				stackTrace + Environment.NewLine;
			LogWriter.LogSystem(message);
		}
	}
}
