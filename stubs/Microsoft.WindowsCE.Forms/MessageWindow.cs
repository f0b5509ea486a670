// Stand-in for the device's Microsoft.WindowsCE.Forms library, which is not to be had on this
// host: only the members the editor uses. A MessageWindow is a hidden native window of this
// host's Windows Forms, and each message it receives reaches WndProc.
using System;

namespace Microsoft.WindowsCE.Forms
{
    /// <summary>A window message as handed to MessageWindow.WndProc.</summary>
    public struct Message
    {
        public int Msg { get; set; }
        public IntPtr WParam { get; set; }
    }

    /// <summary>A hidden window whose messages are handed to WndProc.</summary>
    public class MessageWindow
    {
        private readonly Listener listener;

        public MessageWindow()
        {
            listener = new Listener(this);
        }

        public IntPtr Hwnd
        {
            get { return listener.Handle; }
        }

        protected virtual void WndProc(ref Message m)
        {
        }

        private class Listener : System.Windows.Forms.NativeWindow
        {
            private readonly MessageWindow owner;

            public Listener(MessageWindow owner)
            {
                this.owner = owner;
                System.Windows.Forms.CreateParams cp = new System.Windows.Forms.CreateParams();
                cp.Caption = "";
                CreateHandle(cp);
            }

            protected override void WndProc(ref System.Windows.Forms.Message m)
            {
                Message message = new Message();
                message.Msg = m.Msg;
                message.WParam = m.WParam;
                owner.WndProc(ref message);
                base.WndProc(ref m);
            }
        }
    }
}
