/*
 * Delivers events of type T one at a time, in order, on a single background thread that calls the
 * supplied method. AddEvent stores an item in a pending list and starts a short helper thread. The
 * helper moves pending items into the work list under a shared mutex and then signals an
 * AutoResetEvent. The worker takes items from the front of the work list under that same mutex and
 * waits on the event when the list is empty.
 */
using System.Threading;
using System.Collections.Generic;
using System;
using Utilities;


namespace DraneFen
{
    public class EventDispatcher<T>
    {
        Thread dispatchThread;
        public delegate void DispatchMethod(T eventData);
        DispatchMethod method;
        AutoResetEvent autoEvent;
        int delay;

        public EventDispatcher(DispatchMethod method, int delay) : this(method)
        {
            this.delay = delay;
        }

        List<T> eventList = new List<T>();
        List<T> pendingList = new List<T>();

        public EventDispatcher(DispatchMethod method)
        {
            autoEvent = new AutoResetEvent(false);
            this.method = method;

            // The worker starts during construction, so the dispatch method may be called from
            // this point on.
            dispatchThread = ThreadFactory.CreateThread(WorkMethod);
            dispatchThread.IsBackground = true;
            dispatchThread.SetApartmentState(ApartmentState.MTA);
            dispatchThread.Start();
        }

        /// <summary>
        /// This field is static, so all dispatchers with the same T share one lock. The handler
        /// also runs under it, which blocks helper threads while a handler is busy.
        /// </summary>
        private static readonly IMutexLock _mutexLock = new MutexLockLoggingDecorator(new MutexLock("EventDispatcherMutexLock"));

        public void AddEvent(T item)
        {
            // Each event is queued from its own short thread, so the native callback returns at
            // once; events keep their arrival order through the pending list.
            lock (pendingList)
            {
                pendingList.Add(item);
            }
            Thread helperThread = ThreadFactory.CreateThread(new ThreadStart(delegate()
            {

                _mutexLock.ExecuteCodeUsingLock(delegate()
                {
                    lock (pendingList)
                    {
                        eventList.AddRange(pendingList);
                        pendingList.Clear();
                    }
                });

                // Signals even when another helper already moved the items. For example, two quick
                // AddEvent calls may leave the second helper with nothing to move, and its extra
                // signal only makes the worker recheck an empty list.
                autoEvent.Set();
            })
    );
            helperThread.IsBackground = true;
            helperThread.SetApartmentState(ApartmentState.MTA);
            helperThread.Start();
        }

        void WorkMethod()
        {
            try
            {
                while (true)
                {
                    bool endWhile = false;

                    _mutexLock.ExecuteCodeUsingLock(delegate()
                    {
                        if (eventList.Count > 0)
                        {
                            SystemOutput.WriteLine("Event list:{0}", eventList.Count);

                            T item = eventList[0];
                            eventList.RemoveAt(0);

                            if (method != null)
                            {
                                try
                                {
                                    method(item);
                                }
                                finally
                                {
                                }
                            }
                        }
                        else
                        {
                            endWhile = true;
                        }
                    });

                    if (endWhile)
                    {
                        // A signal that came while the worker was busy stays set, so this wait
                        // returns at once and no queued item is missed.
                        autoEvent.WaitOne();
                    }
                }
            }
            finally
            {
                // Logged only if an exception escapes the loop and ends the thread.
                SystemOutput.WriteLine("Thread die");
            }
        }
    }
}
