// Stands in for WPF's keyboard state (System.Windows.Input.Keyboard and Key, PresentationCore),
// which Mono does not have: the editor asks whether Space or Escape is held. Key state is kept
// from the key messages of the WinForms message loop, watched from the first question on.
using System.Collections.Generic;
using System.Windows.Forms;

namespace System.Windows.Input
{
    public enum Key
    {
        None,
        Escape,
        Space,
    }

    public static class Keyboard
    {
        private static KeyWatcher s_watcher;

        public static bool IsKeyDown(Key key)
        {
            if (s_watcher == null)
            {
                s_watcher = new KeyWatcher();
                System.Windows.Forms.Application.AddMessageFilter(s_watcher);
            }
            return s_watcher.IsDown(key == Key.Escape ? Keys.Escape : key == Key.Space ? Keys.Space : Keys.None);
        }

        private sealed class KeyWatcher : IMessageFilter
        {
            private const int WM_KEYDOWN = 0x100;
            private const int WM_KEYUP = 0x101;
            private const int WM_SYSKEYDOWN = 0x104;
            private const int WM_SYSKEYUP = 0x105;
            private const int WM_KILLFOCUS = 0x8;

            private readonly HashSet<Keys> _down = new HashSet<Keys>();

            public bool IsDown(Keys key)
            {
                return _down.Contains(key);
            }

            public bool PreFilterMessage(ref Message m)
            {
                Keys key = (Keys)(m.WParam.ToInt64() & (long)Keys.KeyCode);
                switch (m.Msg)
                {
                    case WM_KEYDOWN:
                    case WM_SYSKEYDOWN:
                        _down.Add(key);
                        break;
                    case WM_KEYUP:
                    case WM_SYSKEYUP:
                        _down.Remove(key);
                        break;
                    case WM_KILLFOCUS:
                        // A key released while another window had focus is never seen.
                        _down.Clear();
                        break;
                }
                return false;
            }
        }
    }
}
