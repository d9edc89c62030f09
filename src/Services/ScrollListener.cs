/*
 * Receives scroll, resize and map pin click calls from page JavaScript and rebroadcasts them as
 * static events that any component can subscribe to. Scroll compares the new top offset with the
 * previous one to report crossing the threshold downward or upward. It also passes the raw
 * position to ScrollAny subscribers, gated by scrollCount.
 */
using Microsoft.JSInterop;

namespace Website.Client.Services
{
    public class ScrollListener
    {
        public static event System.EventHandler<int>? ScrollDown;
        public static event System.EventHandler<int>? ScrollUp;
        public static event System.EventHandler<SizePos>? ScrollAny;
        public static event System.EventHandler<SizePos>? ResizeEnded;
        public static event System.EventHandler<string>? MapPinClicked;

        public static int threshold = 400;
        public static int lastPos = 0;
        public static int scrollCount = 0;

        // Called by JS
        [JSInvokable]
        public static void Scroll(SizePos sizePos)
        {
            // Example with threshold 400: going from 350 to 420 raises ScrollDown with 420, and
            // going from 420 to 380 raises ScrollUp with 380. Landing exactly on 400 raises
            // neither.
            if (lastPos < sizePos.Top && lastPos < threshold && sizePos.Top > threshold)
            {
                ScrollDown?.Invoke(null, (int)sizePos.Top);
            }
            else if (lastPos > sizePos.Top && lastPos > threshold && sizePos.Top < threshold)
            {
                ScrollUp?.Invoke(null, (int)sizePos.Top);
            }

            if (scrollCount % 128 == 0)
            {
                ScrollAny?.Invoke(null, sizePos);
                scrollCount = -1;
            }
            // Truncated to int and kept for the next call's crossing test.
            lastPos = (int)sizePos.Top;
            scrollCount++;
        }

        // Called by JS
        [JSInvokable]
        public static void Resize(SizePos sizePos)
        {
            ResizeEnded?.Invoke(null, sizePos);
        }

        [JSInvokable]
        public static void MapPinClick(string id)
        {
            MapPinClicked?.Invoke(null, id);
        }
    }
}
