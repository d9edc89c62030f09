/*
 * Shows session notifications as a list and removes them one at a time, oldest first. A handler on
 * the session's NotificationShown event queues each one and starts a repeating three-second timer
 * when the queue was empty. Each tick flags the front item for a removal animation, and a one-shot
 * 180 ms timer then dequeues it; a tick that finds the queue empty stops the repeating timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Website.Client.Services;
using Timer = System.Timers.Timer;

namespace Website.Client.Shared {
    public class Notifier : ComponentBase, IDisposable {
        /// <summary>
        /// The item flagged on a tick and the item dequeued 180 ms later are both the front of this
        /// queue, so the oldest goes first.
        /// </summary>
        private Queue<NotificationInfo> notifications = new();
        /// <summary>
        /// True from a tick until the dequeue 180 ms later, and adds the animation class to the
        /// list.
        /// </summary>
        private bool removedItem = false;

        private Timer timer;
        private Timer animTimer;
        /// <summary>
        /// Kept so that Dispose can detach the same delegate from the session event.
        /// </summary>
        private EventHandler<NotificationInfo> shown;
        public Notifier() {
            timer = new Timer(3000);
            timer.AutoReset = true;
            // For example, with three items queued, the first is flagged at 3 s and gone at 3.18
            // s, and the second is flagged at 6 s.
            timer.Elapsed += (o, e) => {
                if (notifications.Count() > 0) {
                    removedItem = true;
                    notifications.First().BeingRemoved = true;
                    animTimer.Start();
                }
                else {
                    timer.Stop();
                }
                this.StateHasChanged();
            };
            animTimer = new Timer(180);
            animTimer.AutoReset = false;
            animTimer.Elapsed += (o, e) => {
                notifications.TryDequeue(out _);
                removedItem = false;
                this.StateHasChanged();
            };
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.AddAttribute(2, "b-lola6u2kd1");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "list " + (removedItem ? "notification-anim" : ""));
            builder.AddAttribute(5, "b-lola6u2kd1");
            foreach (NotificationInfo info in notifications) {
                builder.OpenComponent<Notification>(6);
                builder.AddAttribute(7, "NotificationInfo", info);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync() {
            session.NotificationShown += shown = (o, e) => {
                if (notifications.Count() == 0) {
                    timer.Start();

                }
                notifications.Enqueue(e);
                this.StateHasChanged();
            };
        }
        public void Dispose() {
            session.NotificationShown -= shown;
            timer.Dispose();
            animTimer.Dispose();
        }
        [Inject] HtmlHelpers htmlHelpers { get; set; }
        [Inject] SessionData session { get; set; }
    }
}
