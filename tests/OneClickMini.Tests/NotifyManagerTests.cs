/*
 * Checks that NotifyManager hands each message to registered observers other than the sender, in
 * send order, and never to an observer removed before sending. Delivery may finish after Notify
 * returns, so the test polls with WaitUntil and RecordingObserver locks its list.
 */
using System.Collections.Generic;
using OneClickMini.Defines;
using OneClickMini.Foundation;
using Xunit;

namespace OneClickMini.Tests
{
    public class NotifyManagerTests
    {
        private class RecordingObserver : IObserver
        {
            public readonly List<object> Messages = new List<object>();

            /// <summary>
            /// Only MainValue is kept, so the test can compare the received values 0 to 4 in order.
            /// </summary>
            public void Update(object sender, NotifyMsg msg)
            {
                lock (Messages)
                    Messages.Add(msg.MainValue);
            }

            public int Count
            {
                get { lock (Messages) return Messages.Count; }
            }
        }

        [Fact]
        public void MessagesReachOtherObserversInOrder()
        {
            var notifyManager = new NotifyManager();
            var sender = new RecordingObserver();
            var receiver = new RecordingObserver();
            var unregistered = new RecordingObserver();
            notifyManager.RegObserver(sender);
            notifyManager.RegObserver(receiver);
            notifyManager.RegObserver(unregistered);
            notifyManager.UnregObserver(unregistered);

            for (int i = 0; i < 5; i++)
                notifyManager.Notify(sender, new NotifyMsg(OneClickMiniMessage.NOTIFY_MESSAGE.SelectNewPatient, i));

            Assert.True(ServerFixture.WaitUntil(() => receiver.Count == 5));
            Assert.Equal(new object[] { 0, 1, 2, 3, 4 }, receiver.Messages);
            Assert.Empty(sender.Messages);
            Assert.Empty(unregistered.Messages);
        }
    }
}
