/*
 * Raises OnAccessibilityFocus with the child view whenever a child of the host asks to send an
 * accessibility focus event, then passes the event on to the base handling unchanged.
 */
using System;
using AndroidX.Core.View;
using Android.Views;
using Android.Views.Accessibility;

namespace Draravik.AndroidApp.Views
{
    public class EventAccessibilityDelegate : AccessibilityDelegateCompat
    {
        public event EventHandler<View> OnAccessibilityFocus;
        public override bool OnRequestSendAccessibilityEvent(ViewGroup host, View child, AccessibilityEvent e)
        {
            if ((int) e.EventType == 0x8000) // Accessibility focus
            {
                OnAccessibilityFocus?.Invoke(this, child);
            }
            return base.OnRequestSendAccessibilityEvent(host, child, e);
        }
    }
}
