// Stands in for the ScintillaNET editor control (a Scintilla wrapper for WinForms): key bindings
// of the find commands (Ctrl+F find, Ctrl+H replace, F3 / Shift+F3 find next / previous).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ScintillaNET
{
    public struct KeyBinding : IEquatable<KeyBinding>
    {
        public KeyBinding(Keys keyCode, Keys modifiers)
        {
            KeyCode = keyCode;
            Modifiers = modifiers;
        }

        public Keys KeyCode { get; private set; }
        public Keys Modifiers { get; private set; }

        public bool Equals(KeyBinding other)
        {
            return KeyCode == other.KeyCode && Modifiers == other.Modifiers;
        }

        public override bool Equals(object obj)
        {
            return obj is KeyBinding && Equals((KeyBinding)obj);
        }

        public override int GetHashCode()
        {
            return (int)KeyCode ^ (int)Modifiers;
        }
    }

    public class Commands
    {
        private readonly Scintilla _scintilla;
        /// <summary>
        /// Only the find keys are bound in this stub, whereas ScintillaNET's table also binds the
        /// editing and navigation keys. Here those keys fall through to the TextBox's own handling.
        /// </summary>
        private readonly Dictionary<KeyBinding, BindableCommand> _bindings = new Dictionary<KeyBinding, BindableCommand>
        {
            { new KeyBinding(Keys.F, Keys.Control), BindableCommand.ShowFind },
            { new KeyBinding(Keys.H, Keys.Control), BindableCommand.ShowReplace },
            { new KeyBinding(Keys.F3, Keys.None), BindableCommand.FindNext },
            { new KeyBinding(Keys.F3, Keys.Shift), BindableCommand.FindPrevious },
        };

        internal Commands(Scintilla scintilla)
        {
            _scintilla = scintilla;
        }

        public List<KeyBinding> GetKeyBindings(BindableCommand command)
        {
            return _bindings.Where(b => b.Value == command).Select(b => b.Key).ToList();
        }

        /// <summary>
        /// Runs the command bound to the key; false when none is.
        /// </summary>
        internal bool Execute(KeyBinding key)
        {
            BindableCommand command;
            if (!_bindings.TryGetValue(key, out command))
            {
                return false;
            }
            FindReplace findReplace = _scintilla.FindReplace;
            switch (command)
            {
                case BindableCommand.ShowFind:
                // ShowReplace opens the same window as ShowFind in this stub, whereas
                // ScintillaNET's dialog switches to its replace page.
                case BindableCommand.ShowReplace:
                    findReplace.ShowWindow();
                    break;
                case BindableCommand.FindNext:
                    findReplace.Find(true);
                    break;
                case BindableCommand.FindPrevious:
                    findReplace.Find(false);
                    break;
                case BindableCommand.ReplaceNext:
                    findReplace.ReplaceNext();
                    break;
            }
            return true;
        }
    }
}
