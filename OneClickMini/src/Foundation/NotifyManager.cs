/*
 * Passes messages between view models through one background worker thread, in the order they were
 * sent. Notify only queues a message and signals an event. The worker drains the queue one message
 * at a time and calls Update on a snapshot of the registered observers, skipping the sender.
 * Registration and delivery use separate locks, so an observer can register or unregister while a
 * message is being delivered. Update is always called on the worker thread, never on the caller's
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace OneClickMini.Foundation
{
    /// <summary>
    /// ViewModel 사이의 메시지를 전달하는 관리자, 보낸 순서대로 하나의 작업 쓰레드에서 구독자에게 전달함
    /// </summary>
    public class NotifyManager
    {
        /// <summary>
        /// Guarded by its own lock; the worker copies it before delivering each message.
        /// </summary>
        private readonly List<IObserver> _observers = new List<IObserver>();
        private readonly Queue<QueueMsg> _msgQueue = new Queue<QueueMsg>();
        /// <summary>
        /// Auto-reset: each Set wakes the worker at most once, but no message is lost because the
        /// worker empties the queue before it waits again.
        /// </summary>
        private readonly AutoResetEvent _msgQueueEvent = new AutoResetEvent(false);

        public NotifyManager()
        {
            // A background thread does not keep the process alive at exit, and this loop never
            // returns.
            Thread workerThread = new Thread(ProcessMsgQueue);
            workerThread.IsBackground = true;
            workerThread.Start();
        }

        public void RegObserver(IObserver observer)
        {
            lock (_observers)
            {
                // Null and duplicate registrations are ignored, so an observer gets each message
                // only once.
                if (observer != null && _observers.Contains(observer) == false)
                    _observers.Add(observer);
            }
        }

        public void UnregObserver(IObserver observer)
        {
            lock (_observers)
            {
                _observers.Remove(observer);
            }
        }

        /// <summary>
        /// 메시지를 대기열에 넣음, 보낸 객체를 제외한 구독자에게 전달됨
        /// </summary>
        public void Notify(object sender, NotifyMsg msg)
        {
            lock (_msgQueue)
            {
                _msgQueue.Enqueue(new QueueMsg() { Sender = sender, Msg = msg });
            }
            // Signalled after the lock is released; if several Notify calls land before the worker
            // wakes, it still picks up all of them one by one.
            _msgQueueEvent.Set();
        }

        private void ProcessMsgQueue()
        {
            while (true)
            {
                QueueMsg queueMsg = null;
                lock (_msgQueue)
                {
                    if (0 < _msgQueue.Count)
                        queueMsg = _msgQueue.Dequeue();
                }

                if (queueMsg == null)
                {
                    // Waits only when the queue was empty, so queued messages are delivered before
                    // the thread sleeps.
                    _msgQueueEvent.WaitOne();
                    continue;
                }

                IObserver[] observers;
                lock (_observers)
                {
                    // A snapshot lets Update register or unregister observers without changing the
                    // list during the loop, and keeps the lock from being held during callbacks.
                    observers = _observers.ToArray();
                }

                foreach (IObserver observer in observers)
                {
                    // Identity check, so a sender that is also an observer never receives its own
                    // message.
                    if (ReferenceEquals(observer, queueMsg.Sender))
                        continue;

                    // A failing observer is logged and skipped; the others still get the message
                    // and the worker keeps running.
                    try
                    {
                        observer.Update(queueMsg.Sender, queueMsg.Msg);
                    }
                    catch (Exception e)
                    {
                        Logger._OutputErrorMsg("메시지를 전달하는 도중 오류가 발생하였습니다.\n- 오류 : {0}", e.Message);
                    }
                }
            }
        }
    }
}
