// Stand-in for Amib.Threading.SmartThreadPool (the SmartThreadPool library): a small working
// pool with at most maxWorkerThreads threads; a thread idle for idleTimeout ms ends.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Amib.Threading
{
	public class SmartThreadPool
	{
		private readonly int _idleTimeout;
		private readonly int _maxThreads;
		private readonly Queue<Action> _queue = new Queue<Action>();
		private readonly object _lock = new object();
		private int _threads;
		private int _idleThreads;
		private int _pending;

		public SmartThreadPool(int idleTimeout, int maxWorkerThreads)
		{
			_idleTimeout = idleTimeout;
			_maxThreads = Math.Max(1, maxWorkerThreads);
		}

		public void QueueWorkItem(Action action)
		{
			lock (_lock)
			{
				_queue.Enqueue(action);
				_pending++;
				if (_idleThreads > 0)
				{
					Monitor.PulseAll(_lock);
				}
				else if (_threads < _maxThreads)
				{
					_threads++;
					new Thread(Loop) { IsBackground = true }.Start();
				}
			}
		}

		/// <summary>Blocks until every queued work item has run.</summary>
		public void WaitForIdle()
		{
			lock (_lock)
			{
				while (_pending > 0)
				{
					Monitor.Wait(_lock);
				}
			}
		}

		private void Loop()
		{
			while (true)
			{
				Action action;
				lock (_lock)
				{
					while (_queue.Count == 0)
					{
						_idleThreads++;
						bool signalled = Monitor.Wait(_lock, _idleTimeout);
						_idleThreads--;
						if (!signalled && _queue.Count == 0)
						{
							_threads--;
							return;
						}
					}
					action = _queue.Dequeue();
				}
				try
				{
					action();
				}
				catch
				{
					// A work item reports its own errors; the pool thread carries on.
				}
				lock (_lock)
				{
					_pending--;
					Monitor.PulseAll(_lock);
				}
			}
		}
	}
}
