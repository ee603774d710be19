/*
 * Fans panel trigger events out to any number of waiting subscribers. Subscribe adds a
 * Subscription backed by an unbounded buffer, and Publish posts each session, event and trigger to
 * every current subscription under a lock. A subscription's Start reads its buffer and tests each
 * item with a caller-supplied comparison. It returns the first matching trigger, or null when the
 * timeout or a Dispose comes first, and either way it removes itself from the list. Events
 * published before Subscribe are not seen by that subscription.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Server
{
    using ProtectorNet.CommServer;
    using ProtectorNet.Linking.Triggers;
    using ProtectorNet.Notifications;
    using System.Threading;
    using System.Threading.Tasks.Dataflow;

    public class MultiSubscriber
    {
        /// <summary>
        /// Bundles the three published values so they travel through the dataflow block as one
        /// item.
        /// </summary>
        public class TriggerWrapper
        {
            public IPanelSession Session { get; private set; }
            public DeviceTriggerBase Trigger { get; private set; }
            public IPanelEvent PanelEvent { get; private set; }
            public TriggerWrapper(IPanelSession session, IPanelEvent panelEvent, DeviceTriggerBase trigger)
            {
                Session = session;
                Trigger = trigger;
                PanelEvent = panelEvent;
            }

        }
        public class Subscription : IDisposable
        {
            private ISourceBlock<TriggerWrapper> itemSource;
            private MultiSubscriber source;
            private CancellationTokenSource cancelSource = new CancellationTokenSource();
            internal Subscription(MultiSubscriber source, ISourceBlock<TriggerWrapper> block)
            {
                this.source = source;
                this.itemSource = block;
            }

            internal void Post(IPanelSession session, IPanelEvent panelEvent, DeviceTriggerBase item)
            {
                // The cast works because Subscribe always passes a BufferBlock, which is also a
                // target. Once the block is completed, Post declines and the item is dropped.
                DataflowBlock.Post((ITargetBlock<TriggerWrapper>)this.itemSource, new TriggerWrapper(session, panelEvent, item));
            }

            public async Task<DeviceTriggerBase> Start(int timeout, Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> compareFunc)
            {
                // Dispose cancels this delay, which completes it as cancelled and makes the
                // WhenAny below return null as if the timeout had passed.
                var delayTask = Task.Delay(TimeSpan.FromMilliseconds(timeout), cancelSource.Token);
                // StartNew with an async lambda yields a task of a task; Unwrap gives the inner
                // task, which ends with the matching trigger.
                var waitTask = Task.Factory.StartNew(async () =>
                {
                    while (true)
                    {
                        if (cancelSource.IsCancellationRequested)
                        {
                            break;
                        }

                        // Waits with no token, so cancellation is noticed only after an item
                        // arrives. Once the block is completed and empty, ReceiveAsync throws
                        // InvalidOperationException, which faults this task.
                        var item = await DataflowBlock.ReceiveAsync(itemSource);
                        bool result = await compareFunc(item.Session, item.PanelEvent, item.Trigger);
                        if (result)
                        {
                            // Completing the block makes Publish's later posts to this
                            // subscription be declined.
                            itemSource.Complete();
                            return item.Trigger;
                        }
                        // Each non-matching item is followed by a 100 ms pause on this thread
                        // before the next receive, while newer items wait in the buffer.
                        Thread.Sleep(100);

                    }
                    return null;
                }, TaskCreationOptions.LongRunning).Unwrap();

                var t = await Task.WhenAny(new Task[]{delayTask,waitTask});
                if (t == waitTask)
                {
                    // Unsubscribing disposes the subscription and completes the block, but
                    // waitTask has already finished, so its result is still available.
                    source.Unsubscribe(this);
                    var result = await waitTask;
                    return result;
                }
                else
                {
                    source.Unsubscribe(this);
                    return null;
                }
            }


            public void Dispose()
            {
                cancelSource.Cancel();
                itemSource.Complete();
            }
        }

        private object collLock = new object();
        List<Subscription> collection = new List<Subscription>();
        /// <summary>
        /// Holding the lock while posting keeps the list from changing mid-iteration; posts to a
        /// BufferBlock do not wait for a consumer.
        /// </summary>
        public void Publish(IPanelSession session, IPanelEvent panelEvent,DeviceTriggerBase item)
        {
            lock (collLock)
            {
                foreach (var d in collection)
                {
                    d.Post(session, panelEvent, item);
                }
            }
        }

        public Subscription Subscribe()
        {
            var dataflowBlock = new BufferBlock<TriggerWrapper>();
            lock (collLock)
            {
                var subscription = new Subscription(this, dataflowBlock);
                collection.Add(subscription);
                return subscription;
            }
        }

        /// <summary>
        /// Called only from Start. Any exception from Dispose is swallowed, so the removal from the
        /// list still stands.
        /// </summary>
        private void Unsubscribe(Subscription subscription)
        {
            lock (collLock)
            {
                collection.Remove(subscription);
                try
                {
                   subscription.Dispose();
                }
                catch { }
            }
        }
    }
}
