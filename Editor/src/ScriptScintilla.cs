/*
 * A script text control that builds its right-click menu from the selected text or the word under
 * the caret. When that text is a number matching a map thing's id, the menu offers a jump to that
 * thing in the map editor and shows its groups and name as disabled entries. Search results from
 * the script editor come next, capped at ten. Each result jumps to its file and line, and a header
 * item opens the full search.
 */
using FENRELIX.Code.DataStructures;
using Newtonsoft.Json.Linq;
using ScintillaNET;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Editor
{
    class ScriptScintilla : Scintilla
    {
        /// <summary>
        /// Cap on results fetched for the menu; getting exactly this many back is read as a
        /// possibly cut-off list.
        /// </summary>
        private const int maxContextMenuFindRes = 10;
        private ScriptEditor scriptEditor;
        private EditorMain editor;
        /// <summary>
        /// Matches only when the whole string is ASCII letters and digits, so an empty word or one
        /// with underscores or punctuation is not searched.
        /// </summary>
        private readonly Regex worthSearchingRegex = new Regex(@"\A[0-9a-zA-Z]+\z", RegexOptions.Compiled);

        public ScriptScintilla(ScriptEditor scriptEditor, EditorMain editor)
            : base()
        {
            this.scriptEditor = scriptEditor;
            this.editor = editor;
        }

        /// <summary>
        /// A non-empty selection is accepted whatever it contains; only the caret word fallback
        /// must pass the regex.
        /// </summary>
        public bool GetSearchStringAtCursor(out string str)
        {
            str = Selection.Text;
            bool ok = str.Length > 0;
            if (str.Length == 0)
            {
                str = GetWordFromPosition(CurrentPos);
                ok = worthSearchingRegex.Match(str).Success;
            }
            return ok;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only right clicks build a menu; every other button goes to the base handler.
            if (e.Button != MouseButtons.Right)
            {
                base.OnMouseDown(e);
                return;
            }
            string text = "";
            bool worthSearching = GetSearchStringAtCursor(out text);
            // A fresh menu replaces the old one on each right click, so the menu is empty when the
            // text is not worth searching.
            var menu = ContextMenu = new ContextMenu();
            MenuItem mi;

            if (worthSearching)
            {
                int id;
                // Only numeric text is checked against map thing ids, and the loop stops at the
                // first thing whose id matches.
                if (int.TryParse(text, out id))
                {
                    foreach (MapThing block in MapEditor.getMapData().getAllThings())
                    {
                        if (block.Id == id)
                        {
                            string str = "Goto in Editor";
                            mi = new MenuItem(str, (object s, EventArgs ea) =>
                            {
                                gotoInEditor();
                            }, Shortcut.CtrlShiftG);
                            menu.MenuItems.Add(mi);
                            mi = new MenuItem("Group: " + string.Join(",", block.GroupNames));
                            mi.Enabled = false;
                            menu.MenuItems.Add(mi);
                            mi = new MenuItem("Name: " + block.Name);
                            mi.Enabled = false;
                            menu.MenuItems.Add(mi);
                            menu.MenuItems.Add(new MenuItem("-"));
                            break;
                        }
                    }
                }

                var results = scriptEditor.GetFindAllResults(text, maxContextMenuFindRes);
                if (results.Count > 0)
                {
                    ContextMenu.MenuItems.Add(new MenuItem("-"));
                    string l;
                    // For example, 10 results give "First 10 Search Results (click for all)",
                    // while 7 give "Search Results".
                    if (results.Count != maxContextMenuFindRes)
                    {
                        l = "Search Results";
                    }
                    else
                    {
                        l = "First " + maxContextMenuFindRes + " Search Results (click for all)";
                    }
                    var mi2 = new MenuItem(l, (object s, EventArgs ea) =>
                    {
                        scriptEditor.FindAll(text);
                    });
                    ContextMenu.MenuItems.Add(mi2);
                }

                foreach (var f in results)
                {
                    // Each result item keeps its own file and line for its click handler.
                    var item = f;
                    ContextMenu.MenuItems.Add(new MenuItem(item.ToString(), (object s, EventArgs ea) =>
                    {
                        scriptEditor.GotoNearestError(item.File, item.Line, null);
                    }));
                }
            }
        }

        /// <summary>
        /// Reads the caret word again rather than the selection, and moves focus to the main editor
        /// only when GoToBox.search reports a match.
        /// </summary>
        private void gotoInEditor()
        {
            string txt = GetWordFromPosition(CurrentPos);
            if (GoToBox.search(txt, MapEditor.getMapData()))
            {
                editor.Focus();
            }
        }
    }
}
