/*
 * Hands packets from any thread to one consuming loop. Enqueue adds a packet under a lock and
 * signals the event. ProcessQueue runs on its caller's thread, waits up to 100 ms while the queue
 * is empty, and passes each dequeued packet to ProcessPacketEventHander until EndQueue is called
 * or a handler throws.
 */
using OneClickMini.Foundation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace OneClickMini.Infrastructure
{
    /// <summary>
    /// 원클릭 통신 패킷 큐
    /// </summary>
    public class OnePacketQueue
    {
        // declare event..
        public delegate void ProcessPacketEvent(OnePacket packet);
        public event ProcessPacketEvent ProcessPacketEventHander;

        // members..
        protected Queue<OnePacket> _packetQueue = new Queue<OnePacket>();
        public ManualResetEvent _queueResetEvent = new ManualResetEvent(true);
        private volatile bool _endQueue = false;

        /// <summary>
        /// 패킷 큐를 순회함
        /// </summary>
        public void ProcessQueue()
        {
            try
            {
                while (_endQueue == false)
                {
                    if (_packetQueue.Count <= 0)
                    {
                        _queueResetEvent.WaitOne(100);   // 전송할 패킷이 없다면 0.1초 대기
                        // Resetting after each wait makes the next wait block until another
                        // Enqueue signals, instead of returning at once.
                        _queueResetEvent.Reset();
                        continue;
                    }

                    // 대기열에서 패킷을 가져옴
                    OnePacket packet;
                    lock (_packetQueue) packet = _packetQueue.Dequeue();
                    // A packet dequeued while no handler is attached is dropped.
                    if (packet != null && this.ProcessPacketEventHander != null)
                    {
                        this.ProcessPacketEventHander(packet);
                    }
                }
            }
            catch (Exception e)
            {
                Logger._OutputErrorMsg("원클릭 파일서버 패킷 큐를 처리하는 도중 예외가 발생하였습니다.\n- 오류 : {0}", e.Message);
                _queueResetEvent.Set();
            }
        }

        /// <summary>
        /// 서버로 전송할 패킷 메시지를 큐에 저장함
        /// </summary>
        /// <param name="packet"></param>
        public void Enqueue(OnePacket packet)
        {
            lock (_packetQueue) _packetQueue.Enqueue(packet);
            _queueResetEvent.Set();
        }

        /// <summary>
        /// 대기열 처리 루틴을 종료함
        /// </summary>
        public void EndQueue()
        {
            // The loop sees this on its next pass, after any handler call in progress and up to
            // 100 ms of waiting.
            _endQueue = true;
        }
    }
}
