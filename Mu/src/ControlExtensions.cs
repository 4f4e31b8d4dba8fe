/*
 * Runs an action on a control's UI thread: UIThread queues it with BeginInvoke and returns at
 * once, UIThreadInvoke blocks until it finishes; both run it inline when already on that thread.
 */
using System;
using System.Windows.Forms;

namespace Mu
{
    public static class ControlExtensions
    {
        public static void UIThread(this Control @this, Action code)
        {
            if (@this.InvokeRequired)
            {
                @this.BeginInvoke(code);
            }
            else
            {
                code.Invoke();
            }
        }
        public static void UIThreadInvoke(this Control @this, Action code)
        {
            if (@this.InvokeRequired)
            {
                @this.Invoke(code);
            }
            else
            {
                code.Invoke();
            }
        }
    }
}
