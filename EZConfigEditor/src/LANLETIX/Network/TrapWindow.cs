using System.Collections;
using Microsoft.WindowsCE.Forms;

namespace LANLETIX.Network
{
    /// <summary>
    /// Hidden message window that hands each message to the handlers added for its number.
    /// </summary>
    public class TrapWindow : MessageWindow
    {
        private Hashtable handlers = new Hashtable();

        public void AddHandler(int msg, WM_Delegate handler)
        {
            handlers[msg] = (WM_Delegate)System.Delegate.Combine((WM_Delegate)handlers[msg], handler);
        }

        protected override void WndProc(ref Message m)
        {
            WM_Delegate handler = (WM_Delegate)handlers[m.Msg];
            if (handler != null)
            {
                handler(ref m);
            }
            base.WndProc(ref m);
        }
    }
}
