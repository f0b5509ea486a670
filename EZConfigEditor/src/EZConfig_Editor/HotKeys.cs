/*
 * Wraps the Windows CE RegisterHotKey and UnregisterHotKey calls from coredll. A TrapWindow gives
 * the handle that hot keys are registered to, and it receives WM_HOTKEY messages. OnHotKeyPressed
 * passes the message's WParam, which is the id given at registration, to the HotKeyPressed event.
 * The ids of successful registrations are kept in regId, so that UnRegisterAll and the finalizer
 * can release them.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace EZConfig_Editor
{
    public class HotKeys
    {
        const int WM_HOTKEY = 786; // from Winuser.h

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegisterHotKey(IntPtr hWnd, int id, KeyModifiers Modifiers, int key);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int UnregisterHotKey(IntPtr hWnd, int key);

        /// <summary>
        /// Bit flags that can be combined with | to require several modifiers.
        /// </summary>
        public enum KeyModifiers
        {
            None = 0,
            Alt = 1,
            Control = 2,
            Shift = 4,
            Windows = 8,
            Modkeyup = 0x1000
        }

        public delegate void HotKeyPressedHandler(int id);
        public event HotKeyPressedHandler HotKeyPressed;

        private LANLETIX.Network.TrapWindow wndListener;

        public HotKeys()
        {
            regId = new ArrayList();
            // create a window to listen for WM_HOTKEY messages
            wndListener = new LANLETIX.Network.TrapWindow();
            // Each WM_HOTKEY sent to the listener window's handle is routed to OnHotKeyPressed.
            wndListener.AddHandler(WM_HOTKEY, new LANLETIX.Network.WM_Delegate(OnHotKeyPressed));
        }

        ~HotKeys()
        {
            UnRegisterAll();
        }

        ArrayList regId;

        public bool Register(System.Windows.Forms.Keys key)
        {
            return Register(key, KeyModifiers.None, (int)key);
        }

        public bool Register(System.Windows.Forms.Keys key, KeyModifiers modifier)
        {
            return Register(key, modifier, (int)key);
        }

        /// <summary>
        /// The id is recorded only when the native call returns nonzero, so regId holds only
        /// registrations that succeeded.
        /// </summary>
        public bool Register(System.Windows.Forms.Keys key, KeyModifiers modifier, int id)
        {
            bool fSuccess = RegisterHotKey(wndListener.Hwnd, id, modifier, (int)key) != 0;
            if (fSuccess)
            {
                regId.Add(id);
            }

            return fSuccess;
        }

        public bool UnRegister(System.Windows.Forms.Keys key)
        {
            return UnRegister((int)key);
        }

        public bool UnRegister(int id)
        {
            bool fSuccess = UnregisterHotKey(wndListener.Hwnd, id) != 0;
            if (fSuccess)
            {
                // Removes only the first matching id from regId.
                regId.Remove(id);
            }

            return fSuccess;
        }

        public void UnRegisterAll()
        {
            // An entry whose native unregister fails is dropped too, so this loop always ends.
            while (regId.Count > 0)
            {
                // On success UnRegister itself removes the id from regId, so the head of the list
                // moves on in either case.
                if (!UnRegister((int)regId[0]))
                {
                    regId.RemoveAt(0);
                }
            }
        }

        private void OnHotKeyPressed(ref Microsoft.WindowsCE.Forms.Message m)
        {
            if (null != HotKeyPressed)
            {
                // For example, Enter registered with the default id arrives here as 13, which is
                // (int)Keys.Enter.
                HotKeyPressed((int)m.WParam);
            }
        }
    }
}
