/*
 * Hosts a tabbed Lua script editor in which list box rows, tab pages and m_scripts share one
 * order, so one index picks the same script in all three. Script text waits in DataToLoad until
 * MakeActive first shows its tab and builds the Scintilla control. Selection changes from either
 * control go through MakeActive, and code that reorders or adds tabs wraps the change in
 * DisableIndexChanged/EnableIndexChanged so those handlers stay out. Error checking builds a fresh
 * Lua state of stub functions that only validate argument names, then runs each braced script body
 * under an instruction-count hook. A file watcher offers to reload scripts changed on disk, and
 * the open files with caret positions go into settings on close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using NLua;
using NLua.Exceptions;
using ScintillaNET;
using Editor.Properties;
using FENRELIX;
using FENRELIX.Code.DataStructures;
using Valvanix.ToolsUI;

namespace Editor {
    /// <summary>
    /// Editor window owning every open script; tab page i, list row i and m_scripts[i] always
    /// describe the same script.
    /// </summary>
    public class ScriptEditor : EditorForm {
        /// <summary>
        /// Cleared while text is pushed into an editor by code, so scintilla_TextChanged and
        /// scintilla_TextInserted ignore that text and neither flag the block unsaved nor start
        /// bracket insertion.
        /// </summary>
        bool m_loaded;
        /// <summary>
        /// Indexes m_scripts by m_currentScriptIndex, which starts at -1, so reading this before a
        /// successful MakeActive throws.
        /// </summary>
        ScriptBlock m_activeBlock { get { return m_scripts[m_currentScriptIndex]; } }
        int m_currentScriptIndex = -1;

        ScriptAutoComplete m_autoComplete;
        ScriptCallTip m_callTip;
        Keys m_closeShortcut;
        EditorMain m_editor;
        ScriptHelp m_scriptHelp;
        ScriptErrors m_scriptErrors;
        ScriptFindResults m_scriptFindResults;
        ScriptScintilla m_curScintilla;
        /// <summary>
        /// Name of the action or condition that autocomplete just inserted; set by
        /// scintilla_TextInserted and read and cleared by AutocompleteBrackets on the next timer
        /// tick.
        /// </summary>
        string m_lastAutoCompleteMethod;
        /// <summary>
        /// Bound as the list box data source, so adding, removing or replacing an entry updates the
        /// list rows directly; order must match scriptsTabControl.TabPages.
        /// </summary>
        BindingList<ScriptBlock> m_scripts;
        /// <summary>
        /// Set once OnFormClosing has passed the unsaved-changes prompts, so a repeated closing
        /// event does not ask again.
        /// </summary>
        bool m_isClosing;
        /// <summary>
        /// Block whose save opened saveScriptDialog; the dialog's FileOk event carries no block, so
        /// saveScriptDialog_FileOk reads it from here.
        /// </summary>
        ScriptBlock m_saveDialogBlock;

        /// <summary>
        /// Stub signatures registered with Lua in ErrorCheck, one per return type, so a condition
        /// stub hands back a value of the type the script uses.
        /// </summary>
        delegate void ValidateScript( LuaTable table );
        delegate bool ValidateBoolScript( LuaTable table );
        delegate string ValidateStringScript( LuaTable table );
        delegate LuaTable ValidateLuaTableScript( LuaTable table );
        delegate float ValidateFloatScript( LuaTable table );
        delegate double ValidateDoubleScript( LuaTable table );

        /// <summary>
        /// Restores window geometry, wires the list and timer, starts watching the script folder,
        /// then loads the saved open files plus map and world scripts and shows the first tab.
        /// </summary>
        public ScriptEditor( EditorMain editor, List<MapEditorData> maps, MapData worldData, Keys closeShortcut ) {
            InitializeComponent();

            EditorHelpers.GeometryFromString( Settings.Default.ScriptWindowGeometry, this );
            m_closeShortcut = closeShortcut;
            m_editor = editor;
            // 0.18 * 255 is 45.9, truncated to 45, giving a dark grey of RGB(45, 45, 45).
            scriptListBox.BackColor = Color.FromArgb( (int)( .18 * 255 ), (int)( .18 * 255 ), (int)( .18 * 255 ) );
            m_autoComplete = new ScriptAutoComplete();
            m_callTip = new ScriptCallTip();
            m_scripts = new BindingList<ScriptBlock>();
            scriptListBox.DataSource = m_scripts;
            scriptListBox.DisplayMember = "DisplayText";
            m_isClosing = false;
            // Brackets are inserted on a 1 ms timer tick instead of inside the TextInserted
            // notification that detected the autocompleted name.
            insertTimer.Tick += AutocompleteBrackets;

            // Watches every file under the script root including subfolders; SynchronizingObject
            // puts the Changed events on the form's thread, so the handler can show dialogs and
            // touch controls.
            _scriptWatcher = new FileSystemWatcher();
            _scriptWatcher.Path = Path.GetFullPath( ScriptManager.RootPath );
            _scriptWatcher.Filter = "*";
            _scriptWatcher.Changed += OnScriptChangedExternally;
            _scriptWatcher.IncludeSubdirectories = true;
            _scriptWatcher.SynchronizingObject = this;
            _scriptWatcher.EnableRaisingEvents = true;
            _lastWriteTimes = new Dictionary<string, DateTime>();

            // Removes the designer's placeholder tab so the tab count starts at zero, matching the
            // empty m_scripts.
            scriptsTabControl.TabPages.Clear();
            PopulateValues( maps, worldData );
            // If nothing was loaded the list is empty and MakeActive returns without doing
            // anything.
            MakeActive( 0 );
        }

        /// <summary>
        /// Strips everything up to the last "Scripts\" and then up to the last "Maps\", leaving the
        /// id used to match tabs. For example, C:\Game\Scripts\Maps\town.scripts gives
        /// town.scripts. Path separators are first turned into backslashes.
        /// </summary>
        string GetScriptIdFromPath( string path ) {
            // LastIndexOf here is case-sensitive, so a folder spelled "scripts\" is not stripped;
            // ids of files in other subfolders keep them, for example Scripts\Common\a.txt gives
            // Common\a.txt.
            path = path.Replace( Path.DirectorySeparatorChar, '\\' );
            int pos = path.LastIndexOf( "Scripts\\" );
            if ( pos >= 0 ) {
                path = path.Substring( pos + "Scripts\\".Length );
            }
            pos = path.LastIndexOf( "Maps\\" );
            if ( pos >= 0 ) {
                path = path.Substring( pos + "Maps\\".Length );
            }
            return path;
        }

        /// <summary>
        /// Turned off by SaveBlock around its own write and disposed in OnFormClosing.
        /// </summary>
        FileSystemWatcher _scriptWatcher;
        /// <summary>
        /// Last write time seen per script id; a Changed event with the same time is ignored.
        /// </summary>
        Dictionary<string, DateTime> _lastWriteTimes;
        /// <summary>
        /// True between DisableIndexChanged and EnableIndexChanged; both selection handlers return
        /// early while it is set.
        /// </summary>
        bool _indexChangedDisabled;

        /// <summary>
        /// Reacts only to files that already have a tab; any other change under the script root is
        /// ignored.
        /// </summary>
        void OnScriptChangedExternally( object sender, FileSystemEventArgs args ) {
            var fullPath = args.FullPath;
            if ( GetIndexById( GetScriptIdFromPath( fullPath ) ) < 0 ) {
                return;
            }

            var dt = System.IO.File.GetLastWriteTime( fullPath );
            var scriptId = GetScriptIdFromPath( fullPath );
            DateTime recordedWriteTime;
            if ( !_lastWriteTimes.TryGetValue( scriptId, out recordedWriteTime ) ) {
                recordedWriteTime = DateTime.MinValue;
            }
            // One write can raise several Changed events with the same timestamp; only the first
            // gets past this check.
            if ( dt == recordedWriteTime ) {
                return;
            }

            // Recorded before the modal prompt, so further events for the same write that arrive
            // while it is open are dropped.
            _lastWriteTimes[scriptId] = dt;

            var message = string.Format( "{0}\n\nThe script has been modified outside of the editor.\nWould you like to reload it?", fullPath );
            var result = Dialog.YesNo( message, "Script modified" );
            if ( result == DialogResult.Yes ) {
                // LoadScript finds the existing tab by id and swaps its text in place (or its
                // pending DataToLoad), keeping the caret position.
                LoadScript( fullPath, System.IO.File.ReadAllLines( fullPath ), false );
                MakeActive( scriptId );
            }
        }

        /// <summary>
        /// Timer handler that runs once per autocomplete: for a method with parameters it inserts
        /// "({  })" and moves the caret back 3 so it sits between the two spaces, after "({ ", then
        /// shows the call tip; otherwise it inserts "({ })".
        /// </summary>
        void AutocompleteBrackets( object sender, EventArgs args ) {
            if ( m_lastAutoCompleteMethod == null ) { return; }
            try {
                if ( ScriptMeta.HasParams( m_lastAutoCompleteMethod ) ) {
                    m_curScintilla.InsertText( "({  })" );
                    m_curScintilla.CurrentPos -= 3;
                    m_callTip.Show( m_lastAutoCompleteMethod, m_curScintilla );
                } else {
                    m_curScintilla.InsertText( "({ })" );
                }
            } catch( Exception ) {
            } finally {
                m_lastAutoCompleteMethod = null;
                insertTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Reopens the files from the last session, stored as a JSON array of objects with Path and
        /// Pos, then adds each map's scripts and the world's scripts.
        /// </summary>
        void PopulateValues( List<MapEditorData> maps, MapData worldData ) {
            DisableIndexChanged();
            try {
                var openScriptString = Settings.Default.OpenScriptFiles;
                if ( !string.IsNullOrEmpty( openScriptString ) ) {
                    var openScriptFiles = JArray.Parse( openScriptString );
                    // A failure on one entry is logged and the loop moves on; a malformed settings
                    // string is caught by the outer handler, so the map scripts below still load.
                    foreach ( JObject sfile in openScriptFiles ) {
                        var filePath = (string)sfile["Path"];

                        try {
                            // Files that no longer exist are skipped silently.
                            if ( File.Exists( filePath ) ) {
                                var block = LoadScript( filePath, System.IO.File.ReadAllLines( filePath ), false );
                                // Pos is the caret offset saved on close; MakeActive centres on it
                                // when the tab is first shown.
                                block.LastPosition = (int)sfile["Pos"];
                            }
                        } catch ( Exception e ) {
                            FENRELIX.Debug.logError( e.Message );
                            FENRELIX.Debug.logError( e.StackTrace );
                        }
                    }
                }
            } catch ( Exception e ) {
                FENRELIX.Debug.logError( e.Message );
                FENRELIX.Debug.logError( e.StackTrace );
            }
            // Re-enabled before map scripts load; LoadScript disables and enables again around
            // each tab it adds.
            EnableIndexChanged();

            foreach ( var map in maps ) {
                var id = map.Id;
                var file = ScriptManager.MapScriptsFile( id );
                // When a map's script file is already open from the saved list, LoadScript reuses
                // that tab and replaces its text with these lines, keeping the saved caret
                // position.
                var lines = ScriptManager.LoadScripts( file );
                LoadScript( file, lines, false );
            }

            var world = worldData.Name;
            // World scripts load only when the world has a non-blank name.
            if ( !String.IsNullOrWhiteSpace( world ) ) {
                var file = ScriptManager.WorldScriptsFile( world );
                var lines = ScriptManager.LoadScripts( file );
                LoadScript( file, lines, false );
            }
        }

        /// <summary>
        /// Unknown ids give -1, which MakeActive treats as a no-op.
        /// </summary>
        void MakeActive( string name ) {
            MakeActive( GetIndexById( name ) );
        }

        /// <summary>
        /// Selects the script in both the list and the tabs, building its Scintilla editor the
        /// first time, and makes that editor current and focused; indexes out of range do nothing.
        /// </summary>
        void MakeActive( int index ) {
            if ( index < 0 || index >= scriptListBox.Items.Count ) {
                return;
            }

            DisableIndexChanged();
            m_loaded = false;
            m_currentScriptIndex = index;
            scriptListBox.SelectedIndex = index;
            scriptsTabControl.SelectedIndex = index;
            // Blocks are created without an editor; the control is built only on first activation,
            // so untouched tabs cost no editor.
            if ( !m_scripts[index].Loaded ) {
                var scintilla = new ScriptScintilla( this, m_editor );
                ( (ISupportInitialize)scintilla ).BeginInit();
                scintilla.AutoComplete.IsCaseSensitive = false;
                scintilla.AutoComplete.ListString = "";
                scintilla.BackColor = Color.DimGray;
                scintilla.CallTip.BackColor = SystemColors.Window;
                scintilla.Caret.Color = Color.FromArgb( 255, 255, 255 );
                scintilla.Dock = System.Windows.Forms.DockStyle.Fill;
                scintilla.EndOfLine.Mode = EndOfLineMode.LF;
                scintilla.Font = new System.Drawing.Font( "Lucida Console", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
                scintilla.ForeColor = Color.LightGray;
                scintilla.IsBraceMatching = true;
                scintilla.Location = new System.Drawing.Point( 3, 3 );
                scintilla.Name = "scintilla";
                scintilla.Selection.BackColorUnfocused = Color.DimGray;
                scintilla.Size = new System.Drawing.Size( 561, 462 );
                scintilla.Styles.BraceBad.BackColor = SystemColors.Window;
                scintilla.Styles.BraceBad.Size = 11F;
                scintilla.Styles.BraceLight.BackColor = SystemColors.Window;
                scintilla.Styles.BraceLight.Size = 11F;
                scintilla.Styles.CallTip.BackColor = SystemColors.Window;
                scintilla.Styles.ControlChar.BackColor = SystemColors.Window;
                scintilla.Styles.ControlChar.Size = 11F;
                scintilla.Styles.Default.BackColor = SystemColors.Window;
                scintilla.Styles.Default.Size = 11F;
                scintilla.Styles.IndentGuide.BackColor = SystemColors.Window;
                scintilla.Styles.IndentGuide.Size = 11F;
                scintilla.Styles.LastPredefined.BackColor = SystemColors.Window;
                scintilla.Styles.LastPredefined.Size = 11F;
                scintilla.Styles.LineNumber.Size = 11F;
                scintilla.Styles.Max.BackColor = SystemColors.Window;
                scintilla.Styles.Max.Size = 11F;
                scintilla.TabIndex = 3;

                scintilla.CharAdded += scintilla_CharAdded;
                scintilla.StyleNeeded += scintilla_StyleNeeded;
                scintilla.TextInserted += scintilla_TextInserted;
                // Inserts and deletes both route to scintilla_TextChanged, which flags the active
                // block unsaved.
                scintilla.TextInserted += scintilla_TextChanged;
                scintilla.TextDeleted += scintilla_TextChanged;
                scintilla.KeyDown += scintilla_KeyDown;

                // Margin 0 shows line numbers; 32 pixels when the Line Nums toggle is on, 0 hides
                // it.
                scintilla.Margins[0].Width = lineNumButton.Checked ? 32 : 0;

                // The editor is the only control on its tab page; later code finds it as
                // Controls[0].
                scriptsTabControl.TabPages[index].Controls.Add( scintilla );
                ( (ISupportInitialize)scintilla ).EndInit();

                ScriptLexer.Init( scintilla );

                // Runs while m_loaded is false, so the change handlers ignore the initial text.
                scintilla.AppendText( m_scripts[index].DataToLoad );
                // Prevent undo from clearing text
                scintilla.UndoRedo.EmptyUndoBuffer();

                // Uses the caret offset saved from the last session, or 0 for a new block.
                CenterOnPosition( m_scripts[index].LastPosition, scintilla );

                // DataToLoad is cleared after this, so from now on scintilla.Text is the only copy
                // of the script; GetFindAllResults and ErrorCheck read it there.
                m_scripts[index].Unsaved = false;
                m_scripts[index].Loaded = true;
                m_scripts[index].DataToLoad = null;
                m_scripts[index].scintilla = scintilla;
            }

            // Set for both new and already built editors, so m_curScintilla always follows the
            // active tab.
            m_curScintilla = scriptsTabControl.TabPages[index].Controls[0] as ScriptScintilla;
            m_curScintilla.Focus();
            m_loaded = true;

            EnableIndexChanged();
        }

        void CenterOnLine( int line, Scintilla scintilla ) {
            var sci = scintilla.NativeInterface;
            var first = sci.DocLineFromVisible( scintilla.Lines.FirstVisibleIndex );
            var center = first + ( sci.LinesOnScreen() / 2 );
            sci.LineScroll( 0, line - center );
            scintilla.CurrentPos = sci.PositionFromLine( line );
        }

        /// <summary>
        /// CenterOnLine leaves the caret at the start of the line, so the exact offset is restored
        /// afterwards.
        /// </summary>
        void CenterOnPosition( int pos, Scintilla scintilla ) {
            var sci = scintilla.NativeInterface;
            var line = sci.LineFromPosition( pos );
            CenterOnLine( line, scintilla );
            scintilla.CurrentPos = pos;
        }

        /// <summary>
        /// Adds a block and tab for a new id, or reuses the tab with the same id, then joins the
        /// lines into one text ending every line in "\n"; for example ["a", "b"] gives "a\nb\n" and
        /// no lines give "". Live editors get the text at once; others keep it in DataToLoad.
        /// </summary>
        ScriptBlock LoadScript( string filePath, IEnumerable<string> lines, bool readOnly ) {
            var id = GetScriptIdFromPath( filePath );
            var index = GetIndexById( id );
            if ( index < 0 ) {
                DisableIndexChanged();
                // The tab page is named after the id and appended last, matching the block
                // appended to m_scripts just below.
                scriptsTabControl.TabPages.Add( id );
                index = m_scripts.Count;
                var block = new ScriptBlock( id, null, readOnly );
                block.FilePath = filePath;
                m_scripts.Add( block );
                EnableIndexChanged();
            }

            var sb = new StringBuilder();
            if ( lines.Count() > 0 ) {
                foreach ( string line in lines ) {
                    var l = line;
                    // ReadAllLines strips line ends, so normally every line gets exactly one "\n";
                    // lines that already end in one are left alone.
                    if ( !l.EndsWith( "\n" ) ) {
                        l += "\n";
                    }
                    sb.Append( l );
                }
            }

            // Guards the Text assignment so it is not taken as a user edit.
            m_loaded = false;
            if ( m_scripts[index].Loaded ) {
                var pos = m_scripts[index].scintilla.CurrentPos;
                m_scripts[index].scintilla.Text = sb.ToString();
                CenterOnPosition( pos, m_scripts[index].scintilla );
            } else {
                m_scripts[index].DataToLoad = sb.ToString();
            }
            m_loaded = true;

            return m_scripts[index];
        }

        /// <summary>
        /// Removes the block and its tab at the same index to keep them aligned. When the removed
        /// index is at or before the current one, the previous script becomes active: current 3,
        /// remove 1, then index 2 (the same script, shifted) is shown; remove 3 itself and 2 is
        /// shown.
        /// </summary>
        void UnloadScript( int index ) {
            DisableIndexChanged();
            m_scripts.RemoveAt( index );
            var tab = scriptsTabControl.TabPages[index];
            scriptsTabControl.TabPages.Remove( tab );

            // Removing a tab after the current one leaves the current index valid, so nothing is
            // reactivated.
            if ( m_currentScriptIndex >= index ) {
                MakeActive( Math.Max( 0, m_currentScriptIndex - 1 ) );
            }
            EnableIndexChanged();
        }

        public override void onNewMap( List<MapEditorData> mapDatas, MapData worldData ) {
            onMapOpened( mapDatas, worldData );
        }

        public override void onMapOpened( List<MapEditorData> mapDatas, MapData worldData ) {
            PopulateValues( mapDatas, worldData );
        }

        /// <summary>
        /// The id comes from the map file path with a .scripts extension, for example Maps\town.map
        /// gives town.scripts; the tab is closed through UnloadScript directly, with no save
        /// prompt.
        /// </summary>
        public override void OnMapRemoved( MapEditorData removed, List<MapEditorData> mapDatas, MapData worldData ) {
            var id = GetScriptIdFromPath( Path.ChangeExtension( removed.FilePath, ".scripts" ) );
            var index = GetIndexById( id );
            if ( index < 0 ) {
                return;
            }
            UnloadScript( index );
        }

        /// <summary>
        /// Saves each open script's path and caret in the JSON shape PopulateValues reads. The live
        /// caret is used when an editor exists, else the position restored from the last session.
        /// Window geometry is saved too.
        /// </summary>
        void ScriptEditor_FormClosed( object sender, FormClosedEventArgs e ) {
            MapEditor.onFormClosed( this );
            var openScriptFiles = new JArray(
                m_scripts.Select( s => new JObject(
                    new JProperty( "Path", s.FilePath ),
                    new JProperty( "Pos", s.scintilla != null ? s.scintilla.CurrentPos : s.LastPosition )
                    )
                )
            );
            Settings.Default.OpenScriptFiles = openScriptFiles.ToString();
            Settings.Default.ScriptWindowGeometry = EditorHelpers.GeometryToString( this );
            Settings.Default.Save();
        }

        /// <summary>
        /// The flag goes on m_activeBlock, the block of the tab being shown, not one looked up from
        /// the sender.
        /// </summary>
        void scintilla_TextChanged( object sender, EventArgs e ) {
            if ( !m_loaded ) {
                return;
            }
            Scintilla scintilla = sender as Scintilla;
            // Events can still arrive from an editor that is being torn down; those are ignored.
            if ( scintilla.IsDisposed || scintilla.Disposing ) {
                return;
            }
            // Read-only blocks never become unsaved, so Save and the close prompts skip them.
            if ( !m_activeBlock.ReadOnly ) {
                m_activeBlock.Unsaved = true;
            }
        }

        /// <summary>
        /// Reuses the help window unless it was never made or has been closed.
        /// </summary>
        private void helpButton_Click( object sender, EventArgs e ) {
            if ( m_scriptHelp == null || m_scriptHelp.IsDisposed ) {
                m_scriptHelp = new ScriptHelp( MapEditor.CurrentMap.Data );
            }
            m_scriptHelp.BringToFront();
            m_scriptHelp.Focus();
            m_scriptHelp.Show();
        }

        /// <summary>
        /// Styling is done by ScriptLexer for the range Scintilla asks for.
        /// </summary>
        void scintilla_StyleNeeded( object sender, StyleNeededEventArgs e ) {
            var scintilla = (Scintilla)sender;
            ScriptLexer.StyleNeeded( scintilla, e.Range );
        }

        /// <summary>
        /// Shows the call tip for the method being called. On '{' it looks back past an optional
        /// '(' to the word before it: typing "Foo({" gives pos at '{', steps to '(', and the word
        /// is "Foo". On ',' or ';' it searches the current line for the first "({", or else the
        /// first '{', and takes the word before that.
        /// </summary>
        private void scintilla_CharAdded( object sender, CharAddedEventArgs e ) {
            var scintilla = (Scintilla)sender;
            if ( e.Ch == '{' ) {
                var sci = scintilla.NativeInterface;
                var pos = scintilla.CurrentPos - 1;
                // pos must be at least 1 because CharAt(pos - 1) is read.
                if ( pos >= 1 ) {
                    if ( scintilla.CharAt( pos - 1 ) == '(' ) {
                        --pos;
                    }
                    var wordStart = sci.WordStartPosition( pos, true );
                    var text = scintilla.GetRange( wordStart, pos ).Text;

                    m_callTip.Show( text, scintilla );
                }
            } else if ( e.Ch == ',' || e.Ch == ';' ) {
                var sci = scintilla.NativeInterface;
                var pos = scintilla.CurrentPos - 1;
                var line = sci.LineFromPosition( pos );
                var start = scintilla.Lines[line].StartPosition;
                var txt = scintilla.GetRange( start, pos ).Text;
                // Only the first opener on the line is used, so with two calls on one line the tip
                // names the first.
                pos = txt.IndexOf( "({" );
                if ( pos < 0 ) {
                    pos = txt.IndexOf( '{' );
                }
                if ( pos >= 0 ) {
                    pos += start;
                    var wordStart = sci.WordStartPosition( pos, true );
                    var text = scintilla.GetRange( wordStart, pos ).Text;

                    m_callTip.Show( text, scintilla );
                }
            }
            // Every typed character, not only the trigger ones, is passed on for autocomplete.
            m_autoComplete.DoAutoComplete( scintilla );
        }

        /// <summary>
        /// Handled at form level so the close shortcut given by the owner, F4 (error check) and F6
        /// (sound preview) work whichever control has focus; returning true stops further handling
        /// of the key.
        /// </summary>
        protected override bool ProcessCmdKey( ref Message msg, Keys keyData ) {
            if ( keyData == m_closeShortcut ) {
                Close();
                return true;
            } else if ( keyData == Keys.F4 ) {
                ErrorCheck();
                return true;
            } else if ( keyData == Keys.F6 ) {
                PlaySoundFromCurrentLine();
                return true;
            }
            return base.ProcessCmdKey( ref msg, keyData );
        }

        /// <summary>
        /// When the pressed key matches a binding for Find Next or Replace Next, focus moves to the
        /// find/replace window.
        /// </summary>
        void scintilla_KeyDown( object sender, KeyEventArgs e ) {
            var scintilla = m_curScintilla;
            List<KeyBinding> pressKeys = scintilla.Commands.GetKeyBindings( BindableCommand.FindNext );
            List<KeyBinding> replaceKeys = scintilla.Commands.GetKeyBindings( BindableCommand.ReplaceNext );
            var binding = new KeyBinding( e.KeyCode, e.Modifiers );
            if ( pressKeys.Contains( binding ) || replaceKeys.Contains( binding ) ) {
                // Key is bound to show find dialog, so focus the find dialog
                scintilla.FindReplace.Window.Focus();
            }
        }

        /// <summary>
        /// Prefills the prompt with the search text under the cursor when there is one; Cancel
        /// stops the search.
        /// </summary>
        void FindAll() {
            string searchStr;
            var found = m_curScintilla.GetSearchStringAtCursor( out searchStr );
            var dr = Dialog.PromptWithCancel( "Text to search for", "Global Script Search", found ? searchStr : "", out string txt ); ;
            if ( dr == DialogResult.Cancel ) { return; }
            FindAll( txt );
        }

        /// <summary>
        /// Searches every file under the script root line by line with a case-sensitive Contains.
        /// For a file open in a tab the tab's text is searched, so unsaved edits are found. Line
        /// numbers start at 0. maxRes 0 means no limit; a positive value returns as soon as that
        /// many hits are found, for example 5 returns after the fifth.
        /// </summary>
        public List<ScriptErrors.ScriptError> GetFindAllResults( string searchstr, int maxRes = 0 ) {
            var ret = new List<ScriptErrors.ScriptError>();
            var dir = Directory.EnumerateFiles( ScriptManager.RootPath, "*", SearchOption.AllDirectories );
            foreach ( var path in dir ) {
                Int32 lineNum = 0;
                var name = GetScriptIdFromPath( path );
                var match = GetIndexById( name );
                string txt = null;
                if ( match >= 0 ) {
                    // Unloaded blocks hold their text in DataToLoad, loaded ones only in the
                    // editor.
                    txt = m_scripts[match].Loaded ? m_scripts[match].scintilla.Text : m_scripts[match].DataToLoad;
                } else {
                    txt = File.ReadAllText( path );
                }
                // "\r\n" comes first so a CRLF pair counts as one break and does not add an empty
                // line to the count.
                var split = txt.Split( new string[] { "\r\n", "\n" }, StringSplitOptions.None );
                foreach ( var str in split ) {
                    if ( str.Contains( searchstr ) ) {
                        ret.Add( new ScriptErrors.ScriptError( name, lineNum, str ) );
                        if ( ( maxRes > 0 ) && ( maxRes <= ret.Count ) ) {
                            return ret;
                        }
                    }
                    lineNum++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Reuses the results window if still open; with no hits it is closed and a message box is
        /// shown instead.
        /// </summary>
        public void FindAll( string searchstr ) {
            if ( m_scriptFindResults == null || m_scriptFindResults.IsDisposed ) {
                m_scriptFindResults = new ScriptFindResults( this );
            }

            var results = GetFindAllResults( searchstr );
            if (results.Count == 0) {
                m_scriptFindResults.Close();
                MessageBox.Show( "No search results found.", "Search Complete", MessageBoxButtons.OK, MessageBoxIcon.Information );
                return;
            }

            m_scriptFindResults.SetResults( results );
            m_scriptFindResults.GoToFirst();
            m_scriptFindResults.BringToFront();
            m_scriptFindResults.Focus();
            m_scriptFindResults.Show();
        }

        private void errorCheckButton_Click( object sender, EventArgs e ) {
            ErrorCheck();
        }

        /// <summary>
        /// Switches to the script with this id, opening it from disk if needed, first under the
        /// script root and then under the Maps folder of the asset root. If neither holds it,
        /// MakeActive does nothing and the line is marked in the current editor. line is a 0-based
        /// document line.
        /// </summary>
        public void GotoNearestError( string id, int line, string msg ) {
            if ( m_activeBlock.Id != id ) {
                var curIndex = GetIndexById( id );
                if ( curIndex < 0 ) {
                    var fullPath = Path.Combine( ScriptManager.RootPath, id );
                    if ( !File.Exists( fullPath ) ) {
                        fullPath = Path.Combine( AssetManager.RootDirectory, "Maps", id );
                    }
                    if ( File.Exists( fullPath ) ) {
                        LoadScript( fullPath, System.IO.File.ReadAllLines( fullPath ), false );
                    }
                }
                MakeActive( id );
            }
            CenterOnLine( line, m_curScintilla );
            // Marker 0 is the error marker that ClearErrors removes.
            m_curScintilla.Lines[line].AddMarker( 0 );
            if ( msg != null ) {
                m_curScintilla.CallTip.Show( msg, m_curScintilla.NativeInterface.PositionFromLine( line ) );
            }
        }

        public void ClearErrors() {
            var sci = m_curScintilla.NativeInterface;
            sci.MarkerDeleteAll( 0 );
        }

        /// <summary>
        /// Collects the table's keys as strings and asks ScriptMeta which ones the method does not
        /// accept. Any unknown key throws, for example Foo({ x = 1, bad = 2 }) gives "invalid
        /// parameters - 'bad' for 'Foo'". The exception comes back out of the Lua call as a
        /// LuaScriptException.
        /// </summary>
        void ValidateArgs( string methodName, LuaTable args ) {
            var keys = new List<string>();
            foreach (var key in args.Keys) {
                keys.Add(key.ToString());
            }
            var unknownArgs = ScriptMeta.GetUnknownArgs( methodName, keys );
            if ( unknownArgs.Count > 0 ) {
                var message = string.Format(
                    "invalid parameters - '{0}' for '{1}'",
                    string.Join( ", ", unknownArgs ),
                    methodName
                );
                throw new FENRELIX.ScriptArgs.ParseException( message );
            }
        }

        /// <summary>
        /// Rebuilds a Lua state of validating stubs, gathers the active script with its world
        /// script and imports, splits them into braced bodies grouped by trigger, runs each body,
        /// and shows the errors found.
        /// </summary>
        void ErrorCheck() {
            if ( m_scriptErrors == null || m_scriptErrors.IsDisposed ) {
                m_scriptErrors = new ScriptErrors( this );
                // Closing the error window removes its markers from the editor.
                m_scriptErrors.FormClosed += ( s, e ) => ClearErrors();
            }
            m_scriptErrors.ClearErrors();
            m_scriptErrors.ClearWarnings();
            ClearErrors();

            // true scoping is not important, so for simplicity,
            //  recreate the lua interface to dump any old methods
            ScriptManager.LuaInterface = new NLua.Lua();
            // Main.lua runs first so the functions it defines exist when the bodies run.
            ScriptManager.LuaInterface.DoFile( Path.Combine( ScriptManager.RootPath, "Main.lua" ) );
            // wait and waitUntil become stubs that only print; wait adds 1 to its argument, so a
            // non-numeric duration raises a Lua error. triggerArgs gets a triggeredById field so
            // bodies reading it have a value.
            ScriptManager.LuaInterface.DoString( "function wait( duration ) print( duration + 1 ) end", "chunk" );
            ScriptManager.LuaInterface.DoString( "function waitUntil( event ) print( event ) end", "chunk" );
            ScriptManager.LuaInterface.DoString( "triggerArgs = { triggeredById = 1 }", "chunk" );

            // Named scripts need to be cleared so when lua dumps them they aren't around
            ScriptManager.NamedScripts.Clear();

            // since an existing lua file might generate errors (say an action is no longer registered)
            // we need to dump that file and use our new one
            var actions = Enum.GetValues( typeof( ScriptAction.Action ) );
            // Each action is registered under its enum name as a stub that checks the argument
            // names and returns nothing.
            foreach ( ScriptAction.Action v in actions ) {
                var actionName = v.ToString();
                var validate = new ValidateScript( (LuaTable t) => ValidateArgs( actionName, t ) );
                ScriptManager.LuaInterface.RegisterFunction( actionName, validate.Target, validate.Method );
            }

            var conditions = Enum.GetValues( typeof( ScriptCondition.Condition ) );
            // Each condition is first registered with a no-return stub, then registered again
            // under the same name with a stub of its real return type; the second registration is
            // the one the Lua global ends up holding.
            foreach ( ScriptCondition.Condition v in conditions ) {
                // reset validate methods
                ValidateBoolScript validateb = null;
                ValidateStringScript validates = null;
                ValidateLuaTableScript validatet = null;
                ValidateFloatScript validatef = null;
                ValidateDoubleScript validated = null;

                var conditionName = v.ToString();
                var validate = new ValidateScript( (LuaTable t) => ValidateArgs( conditionName, t ) );
                ScriptManager.LuaInterface.RegisterFunction( conditionName, validate.Target, validate.Method );
                // The stub returns true for Bool, "" for String, an empty table for LuaTable, 0
                // for Float and Double; any other return type throws and stops the whole check.
                var type = ScriptCondition.GetReturnType( v );
                // set validate methods based on actual return type so we don't freak out lua
                switch ( type ) {
                    case ScriptCondition.ReturnType.Bool:
                        if ( validateb == null ) { validateb = (LuaTable t) => { ValidateArgs( conditionName, t ); return true; }; }
                        var validateBool = validateb;
                        ScriptManager.LuaInterface.RegisterFunction( conditionName, validateBool.Target, validateBool.Method );
                        break;
                    case ScriptCondition.ReturnType.String:
                        if ( validates == null ) { validates = (LuaTable t) => { ValidateArgs( conditionName, t ); return ""; }; }
                        var validateString = validates;
                        ScriptManager.LuaInterface.RegisterFunction( conditionName, validateString.Target, validateString.Method );
                        break;
                    case ScriptCondition.ReturnType.LuaTable:
                        // The table is created as the Lua global ValidateTable__ and read back
                        // from there; each call replaces that global.
                        if ( validatet == null ) { validatet = (LuaTable t) => { ValidateArgs( conditionName, t ); ScriptManager.LuaInterface.NewTable( "ValidateTable__" ); return (LuaTable)ScriptManager.LuaInterface["ValidateTable__"]; }; }
                        var validateTable = validatet;
                        ScriptManager.LuaInterface.RegisterFunction( conditionName, validateTable.Target, validateTable.Method );
                        break;
                    case ScriptCondition.ReturnType.Float:
                        if ( validatef == null ) { validatef = (LuaTable t) => { ValidateArgs( conditionName, t ); return 0.0f; }; }
                        var validateFloat = validatef;
                        ScriptManager.LuaInterface.RegisterFunction( conditionName, validateFloat.Target, validateFloat.Method );
                        break;
                    case ScriptCondition.ReturnType.Double:
                        if ( validated == null ) { validated = (LuaTable t) => { ValidateArgs( conditionName, t ); return 0.0; }; }
                        var validateDouble = validated;
                        ScriptManager.LuaInterface.RegisterFunction( conditionName, validateDouble.Target, validateDouble.Method );
                        break;
                    default:
                        throw new Exception( "WTF! Unknown type!" );
                }
            }

            // importedLines maps a script id to its lines and importOrder records the order in
            // which they run; imported files are added by HandleImport ahead of the file that
            // imports them.
            var importedLines = new Dictionary<string, string[]>();
            var importOrder = new List<string>();
            // The world script file name comes from Map.WorldName of the active id without its
            // extension, with a .world_scripts extension under the script root.
            var globalPath = Map.WorldName( Path.GetFileNameWithoutExtension( m_activeBlock.Id ) );
            var globalFile = Path.ChangeExtension( Path.Combine( ScriptManager.RootPath, globalPath ), ".world_scripts" );
            try {
                if ( File.Exists( globalFile ) ) {
                    var lines = File.ReadAllLines( globalFile );
                    foreach ( var line in lines ) {
                        ScriptManager.HandleImport( line, importedLines, importOrder );
                    }
                    var scriptName = GetScriptIdFromPath( globalFile );
                    importedLines[scriptName] = lines;
                    importOrder.Add( scriptName );
                }
            } catch ( Exception e ) {
                Console.WriteLine( e.Message );
                Console.WriteLine( e.StackTrace );
            }
            // Import lines in the active script are resolved from the editor text, so unsaved
            // imports take part.
            foreach ( Line line in m_activeBlock.scintilla.Lines ) {
                ScriptManager.HandleImport( line.Text, importedLines, importOrder );
            }
            // The active script is checked from the live editor text, so unsaved edits count.
            // MakeActive always creates the editor for the active block, so scintilla is set here.
            // Line texts end with their line end, which AppendLine below adds again.
            importedLines[m_activeBlock.Id] = m_activeBlock.scintilla.Lines.Cast<Line>().Select( l => l.Text.TrimEnd( '\r', '\n' ) ).ToArray();
            importOrder.Add( m_activeBlock.Id );
            // parse all script lines combined by trigger
            var scriptsByTrigger = new Dictionary<Script.Trigger, List<ScriptErrorCheckInfo>>();
            // Header line parsed most recently at nesting 0; a body that closes is filed under its
            // trigger.
            Script currScript = null;
            var curLua = new StringBuilder();
            foreach ( var path in importOrder ) {
                var lines = importedLines[path];
                var startLine = 0;
                var nesting = 0;
                for ( int i = 0; i < lines.Length; i++ ) {
                    var str = lines[i];
                    // A line starting "{" that opens nesting level 1 starts a body; the brace line
                    // is not added to the Lua and its index becomes startLine. Deeper braces stay
                    // in the Lua text.
                    if ( str.StartsWith( "{" ) ) {
                        ++nesting;
                        if (nesting == 1) {
                            startLine = i;
                            continue;
                        }
                    } else if ( str.StartsWith( "}" ) ) {
                        --nesting;
                        // An empty body adds no entry.
                        if ( nesting == 0 && curLua.Length > 0 ) {
                            // we finish a script, create a new ErrorCheckInfo and reset the lua
                            if ( !scriptsByTrigger.TryGetValue( currScript.m_trigger, out var scripts ) ) {
                                scripts = new List<ScriptErrorCheckInfo>();
                                scriptsByTrigger.Add( currScript.m_trigger, scripts );
                            }
                            scripts.Add( new ScriptErrorCheckInfo( path, curLua.ToString(), startLine ) );
                            curLua.Clear();
                        } else if ( nesting < 0 ) {
                            m_scriptErrors.AddError( path, startLine, "Missing {" );
                        }
                    }
                    if ( nesting >= 1 ) {
                        // Appending ";" makes a trailing "return" a bare return, so Lua does not
                        // read the next line's expression as its return value.
                        if ( str.EndsWith( "return" ) ) {
                            curLua.Append( str ).AppendLine( ";" );
                        } else {
                            curLua.AppendLine( str );
                        }
                    } else {
                        currScript = ScriptManager.parseScript( str );
                    }
                }
                // A body still open at the end of a file is reported at the line where it began.
                if ( nesting > 0 ) {
                    m_scriptErrors.AddError( path, startLine, "Missing }" );
                }
            }
            // All bodies run in one Lua state, so map-load and global bodies run first and the
            // functions they define exist when bodies of other triggers run.
            if ( scriptsByTrigger.TryGetValue( Script.Trigger.OnMapLoad, out var mapLoadScripts ) ) {
                mapLoadScripts.ForEach( i => ErrorCheck( i, importedLines ) );
            }
            if ( scriptsByTrigger.TryGetValue( Script.Trigger.Global, out var globalScripts ) ) {
                globalScripts.ForEach( i => ErrorCheck( i, importedLines ) );
            }
            scriptsByTrigger.Remove( Script.Trigger.OnMapLoad );
            scriptsByTrigger.Remove( Script.Trigger.Global );
            // The remaining triggers run in the dictionary's order.
            scriptsByTrigger.Values.SelectMany( x => x ).ToList().ForEach( i => ErrorCheck( i, importedLines ) );

            // Warnings count only when the Show Warnings toggle is on; with nothing to report the
            // window is closed and a message shown.
            var count = m_scriptErrors.ErrorCount;
            if ( showWarningsButton.Checked ) {
                count = m_scriptErrors.TotalCount;
            }
            if ( count == 0 ) {
                m_scriptErrors.Close();
                MessageBox.Show( "No syntax errors detected.", "Error Check Complete", MessageBoxButtons.OK, MessageBoxIcon.Information );
                return;
            }

            m_scriptErrors.GoToFirstError();
            m_scriptErrors.BringToFront();
            m_scriptErrors.Focus();
            m_scriptErrors.Show();
        }

        // return if the message has an error and the lua line number
        bool ParseMessage( string message, out string chunk, out string error, out int line ) {
            var match = Regex.Match( message, @"^\[.*""(?<chunk>.*)""\]:(?<line>\d+):(?<error>.*)$" );
            if ( !match.Success ) {
                chunk = "";
                error = message;
                line = 0;
                return false;
            } else {
                line = int.Parse( match.Groups["line"].Value, CultureInfo.InvariantCulture );
                error = match.Groups["error"].Value;
                chunk = match.Groups["chunk"].Value;
                return true;
            }
        }

        /// <summary>
        /// Runs one body with its file name as chunk name and turns a failure into an error or
        /// warning at a document line. A count hook is set first whose function raises an error at
        /// once, so any body reaching 10000 Lua instructions is stopped with the timeout message.
        /// The hook is cleared after a run that succeeds.
        /// </summary>
        void ErrorCheck( ScriptErrorCheckInfo info, Dictionary<string, string[]> importedLines ) {
            var lua = info.Lua;
            var fileName = info.FileName;
            var lineNum = info.LineNum;
            string timeoutMsg = "potential infinite loop detected, terminating thread";
            int callThreshold = 10000; // prevents infinite loops by terminating the script
            var infLoopHook = "function watcher( why )\n" +
                $"error( \"{timeoutMsg}\", 2 )\n" +
                "end\n" +
                $"debug.sethook( watcher, \"\", {callThreshold} )\n";
            try {
                ScriptManager.LuaInterface.DoString( infLoopHook, "chunk" );
                ScriptManager.LuaInterface.DoString( lua, fileName );
                ScriptManager.LuaInterface.DoString( "debug.sethook()", "chunk" );
            } catch ( LuaScriptException e ) {
                int line;
                string msg = null;
                string eFileName = fileName;
                // IsNetException marks a failure thrown by a C# stub such as ValidateArgs; its Lua
                // location is parsed from Source.
                if ( e.IsNetException ) {
                    if ( !ParseMessage( e.Source, out eFileName, out msg, out line ) ) {
                        eFileName = e.Source;
                    } else {
                        if ( eFileName == fileName ) {
                            line = lineNum + line;
                        } else {
                            // When the chunk is another file, its lines are walked from the top
                            // counting each line that starts with neither brace; when the count
                            // reaches the Lua line, the start of the body most recently opened is
                            // added.
                            var fileLines = importedLines[eFileName];
                            int startFileLine = 0;
                            int nesting = 0;
                            int luaLine = 0;
                            for ( int i = 0; i < fileLines.Length; i++ ) {
                                var str = fileLines[i];
                                if ( str.StartsWith( "{" ) ) {
                                    ++nesting;
                                    if ( nesting == 1 ) {
                                        startFileLine = i;
                                    }
                                } else if ( str.StartsWith( "}" ) ) {
                                    --nesting;
                                } else {
                                    ++luaLine;
                                    if ( luaLine == line ) {
                                        line += startFileLine;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // The stub's own exception text, such as the invalid-parameters message,
                    // becomes the reported message.
                    msg = e.InnerException.Message;
                } else {
                    ParseMessage( e.Message, out var _, out msg, out int scriptLine );
                    line = lineNum + scriptLine;
                }
                // Messages mentioning nil, and timeouts, are warnings; anything else is an error.
                if ( msg.Contains( "nil" ) || msg.Contains( timeoutMsg ) ) {
                    m_scriptErrors.AddWarning( eFileName, line, msg );
                } else {
                    m_scriptErrors.AddError( eFileName, line, msg );
                }
            } catch ( Exception e ) {
                // Any other exception is shown in a dialog together with the Lua text of the body.
                Dialog.Error( e.Message + "\n " + lua, "Non script error!" );
            }
        }

        /// <summary>
        /// m_currentSoundChannel is -1 when no preview is playing.
        /// </summary>
        void StopPreviewSound() {
            if ( m_currentSoundChannel >= 0 ) {
                AudioManager.StopCue( m_currentSoundChannel );
                m_currentSoundChannel = -1;
            }
        }

        /// <summary>
        /// F6 preview: every Name = "..." or VO = "..." on the caret's line is played in turn, for
        /// example Name = "door_open" plays cue door_open.
        /// </summary>
        void PlaySoundFromCurrentLine() {
            StopPreviewSound();
            var line = m_curScintilla.Lines.Current;
            var text = line.Text;
            var names = m_soundRegex.Matches( text );
            for ( var i = 0; i < names.Count; ++i ) {
                var match = names[i];
                var cue = match.Groups["cue"].ToString();
                var soundId = AudioManager.PlayCue( new SoundCue( cue ) );
                // A positive id means the cue started; the previous preview is stopped first, so
                // only the last started cue on the line keeps playing.
                if ( soundId > 0 ) {
                    StopPreviewSound();
                    m_currentSoundChannel = soundId;
                }
            }
        }

        /// <summary>
        /// Cue names may hold only letters, digits, underscore, slash and space; anything else in
        /// the quotes gives no match.
        /// </summary>
        Regex m_soundRegex = new Regex(
            @"(Name|VO)\s*\=\s*\""(?<cue>[a-zA-Z0-9_/ ]+)\""",
            RegexOptions.Compiled
        );
        int m_currentSoundChannel = -1;

        /// <summary>
        /// When the inserted text is exactly an action or condition name, case-sensitive, and not
        /// already followed by '(' or '{', the name is stored and the timer is started so
        /// AutocompleteBrackets adds the brackets.
        /// </summary>
        void scintilla_TextInserted( object sender, TextModifiedEventArgs e ) {
            if ( !m_loaded ) {
                return;
            }
            int newLine;
            if ( int.TryParse( e.Text, out newLine ) ) {
                // ignore autocompletes inserted on new lines
                return;
            }
            if ( Enum.IsDefined( typeof( ScriptAction.Action ), e.Text ) || Enum.IsDefined( typeof( ScriptCondition.Condition ), e.Text ) ) {
                // Reads the character just after the inserted name; an existing "(" or "{" there
                // means brackets are already present.
                switch ( m_curScintilla.CharAt( e.Position + e.Length ) ) {
                    case '(':
                    case '{':
                        return;
                    default:
                        m_lastAutoCompleteMethod = e.Text;
                        insertTimer.Enabled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Blocks that are read-only or never shown are skipped inside Save; a block with no file
        /// opens the modal save dialog in turn.
        /// </summary>
        public void SaveAll() {
            for ( int i = 0; i < m_scripts.Count; ++i ) {
                Save( i );
            }
        }

        /// <summary>
        /// Three extensions: .txt files are import scripts, .scripts map scripts and .world_scripts
        /// world scripts.
        /// </summary>
        readonly string _fileFilter = string.Format( "Script Files|*{0};*{1};*{2}|Import Scripts|*{0}|Map Scripts|*{1}|World Scripts|*{2}", ".txt", ".scripts", ".world_scripts" );

        /// <summary>
        /// Only blocks with a live editor can be saved, since others hold their text in DataToLoad.
        /// A path not on disk opens the save dialog and the write happens in its FileOk handler;
        /// cancelling leaves the block unsaved.
        /// </summary>
        void Save( int index ) {
            var block = m_scripts[index];
            if ( block.ReadOnly || !block.Loaded ) { return; }
            // This is a new file which won't exist on disk
            if ( !System.IO.File.Exists( block.FilePath ) ) {
                saveScriptDialog.RestoreDirectory = true;
                saveScriptDialog.Filter = _fileFilter;
                saveScriptDialog.InitialDirectory = Path.GetDirectoryName( block.FilePath );
                saveScriptDialog.FileName = block.Id;
                m_saveDialogBlock = block;
                saveScriptDialog.ShowDialog();
                return;
            } else {
                SaveBlock( block );
            }
        }

        /// <summary>
        /// Writes the editor text to FilePath with the watcher off, so this write does not raise a
        /// reload prompt. The watcher is turned back on whether the write succeeded or failed.
        /// </summary>
        private void SaveBlock(ScriptBlock block) {
            _scriptWatcher.EnableRaisingEvents = false;

            var lineList = new List<string>();
            foreach (Line line in block.scintilla.Lines) {
                lineList.Add(line.Text);
            }

            // Whitespace-only lines at the end are dropped, working back from the last line until
            // one has text.
            for (int i = lineList.Count - 1; i >= 0 && String.IsNullOrWhiteSpace(lineList[i]); --i) {
                lineList.RemoveAt(i);
            }
            // TrimEnd also removes the line end that each Line.Text carries; WriteAllLines adds
            // Environment.NewLine back, so "a  \n", "b\n", "\n" is written as a and b on two
            // lines.
            var linesList = lineList.Select(l => l.TrimEnd());

            try {
                // Encoding.ASCII writes any non-ASCII character as '?'.
                System.IO.File.WriteAllLines(block.FilePath, linesList, Encoding.ASCII);
                _lastWriteTimes[block.Id] = System.IO.File.GetLastWriteTime(block.Id) + TimeSpan.FromSeconds(5);
                block.Unsaved = false;
                m_editor.displayMessage(string.Format("{0} saved", block.Id), Microsoft.Xna.Framework.Color.Blue);

                // After a good write a backup copy is made from the file's folder and base name.
                EditorMain.DoAutoSaveBackup(Path.GetDirectoryName(block.FilePath), Path.GetFileNameWithoutExtension(block.FilePath));
            }
            catch (Exception e) {
                Trace.TraceError(e.Message);
                Trace.TraceError(e.StackTrace);
                Dialog.Error("Please check log for details", "Error saving " + block.Id);
            }

            _scriptWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// The typed name serves as id and as file path; unless a file of that name exists relative
        /// to the working directory, the first Save opens the save dialog.
        /// </summary>
        void NewScript( string name ) {
            LoadScript( name, new List<string>(), false );
            MakeActive( name );
        }

        private void openToolStripMenuItem_Click( object sender, EventArgs e ) {
            openScriptDialog.InitialDirectory = Path.GetFullPath( ScriptManager.RootPath );
            openScriptDialog.Filter = _fileFilter;
            openScriptDialog.ShowDialog();
        }

        /// <summary>
        /// Reopening a script that has unsaved edits asks first; answering No only switches to the
        /// open tab, while Yes or an unmodified tab reloads the text from disk.
        /// </summary>
        private void openScriptDialog_FileOk( object sender, CancelEventArgs e ) {
            bool readOnly = false;
            var id = GetScriptIdFromPath( openScriptDialog.FileName );
            var index = GetIndexById( id );
            if ( index >= 0 && m_scripts[index].Unsaved ) {
                var result = Dialog.YesNo( "The file " + id + " is already open with modifications.  Would you like to revert this file and discard all changes?", "Revert File?" );
                if ( result != DialogResult.Yes ) {
                    MakeActive( id );
                    return;
                }
            }
            LoadScript( openScriptDialog.FileName, System.IO.File.ReadAllLines( openScriptDialog.FileName ), readOnly );
            MakeActive( id );
        }

        /// <summary>
        /// Linear search with exact string equality; -1 when the id is not open. LoadScript reuses
        /// ids, so each id appears at most once through it.
        /// </summary>
        int GetIndexById( string id ) {
            for ( int i = 0; i < m_scripts.Count; ++i ) {
                if ( m_scripts[i].Id == id ) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns None when nothing is unsaved; Yes saves (possibly through the save dialog), No
        /// discards, and Cancel is passed back for the caller to abort.
        /// </summary>
        DialogResult CheckForUnsaved( int index ) {
            var script = m_scripts[index];
            if ( script.Unsaved ) {
                var result = Dialog.YesNoCancel( "Do you want to save changes to " + script.Id + "?", "Unsaved Changes Detected" );
                if ( result == DialogResult.Yes ) {
                    Save( index );
                }
                return result;
            }
            return DialogResult.None;
        }

        /// <summary>
        /// Closing the only script closes the window, where OnFormClosing asks about unsaved
        /// changes.
        /// </summary>
        private void closeToolStripMenuItem_Click( object sender, EventArgs e ) {
            // if closing the last script, just close the window
            if ( m_scripts.Count == 1 ) {
                Close();
                return;
            }

            if ( CheckForUnsaved( m_currentScriptIndex ) == DialogResult.Cancel ) {
                return;
            }
            UnloadScript( m_currentScriptIndex );
        }

        /// <summary>
        /// The index check keeps MakeActive from running again for the selection it has just set.
        /// </summary>
        private void scriptListBox_SelectedIndexChanged( object sender, EventArgs e ) {
            if ( _indexChangedDisabled ) {
                return;
            }
            var script = scriptListBox.SelectedItem as ScriptBlock;
            if ( script != null && m_currentScriptIndex != scriptListBox.SelectedIndex ) {
                MakeActive( script.Id );
            }
        }

        private void saveToolStripMenuItem_Click( object sender, EventArgs e ) {
            Save( m_currentScriptIndex );
        }

        /// <summary>
        /// A name already open shows an error and asks again by calling itself; Cancel ends it.
        /// </summary>
        private void newToolStripMenuItem_Click( object sender, EventArgs e ) {
            var result = Dialog.PromptWithCancel( "Please name your new script", "New Script", "NewScript", out var name );
            if ( result == DialogResult.Cancel ) {
                return;
            }
            if ( GetIndexById( name ) >= 0 ) {
                Dialog.Error( "Script already exists, please use a new name", "Error" );
                newToolStripMenuItem_Click( sender, e );
                return;
            }
            NewScript( name );
        }

        /// <summary>
        /// The chosen file becomes the new id and path of the block that opened the dialog before
        /// it is written.
        /// </summary>
        private void saveScriptDialog_FileOk( object sender, CancelEventArgs e ) {
            // The chosen file becomes the block's id as well as its path, so the tab is then
            // matched under the new id.
            var dlg = sender as SaveFileDialog;
            m_saveDialogBlock.Id = GetScriptIdFromPath( dlg.FileName );
            m_saveDialogBlock.FilePath = dlg.FileName;
            SaveBlock( m_saveDialogBlock );
        }

        private void saveAllToolStripMenuItem_Click( object sender, EventArgs e ) {
            SaveAll();
        }

        /// <summary>
        /// Asks about each unsaved script in list order; Cancel on any stops the close and keeps
        /// the watcher. Once the prompts pass, the watcher is unhooked and disposed.
        /// </summary>
        protected override void OnFormClosing( FormClosingEventArgs e ) {
            base.OnFormClosing( e );
            if ( !m_isClosing ) {
                // check for all script save
                for ( int i = 0; i < m_scripts.Count; ++i ) {
                    if ( CheckForUnsaved( i ) == DialogResult.Cancel ) {
                        e.Cancel = true;
                        m_isClosing = false;
                        return;
                    }
                }
            }
            // clean up before we close
            if ( _scriptWatcher != null ) {
                _scriptWatcher.EnableRaisingEvents = false;
                _scriptWatcher.Changed -= OnScriptChangedExternally;
                _scriptWatcher.Dispose();
                _scriptWatcher = null;
            }

            m_isClosing = true;

        }

        /// <summary>
        /// Tab i and m_scripts[i] share the index, so only tabs whose block is Loaded have an
        /// editor at Controls[0] to resize.
        /// </summary>
        private void lineNumButton_Click( object sender, EventArgs e ) {
            var width = lineNumButton.Checked ? 32 : 0;
            for ( int i = 0; i < scriptsTabControl.TabPages.Count; ++i ) {
                if ( m_scripts[i].Loaded ) {
                    var scintilla = scriptsTabControl.TabPages[i].Controls[0] as Scintilla;
                    scintilla.Margins[0].Width = width;
                }
            }
        }

        public override void onEditorMinimized() {
        }

        public override void onEditorMaximized() {
        }

        public override void onEditorRestored() {
        }

        /// <summary>
        /// The flag and the unsubscribing both keep list and tab selection changes made by code
        /// from reaching MakeActive; EnableIndexChanged resubscribes.
        /// </summary>
        void DisableIndexChanged() {
            _indexChangedDisabled = true;
            scriptListBox.SelectedIndexChanged -= scriptListBox_SelectedIndexChanged;
            scriptsTabControl.SelectedIndexChanged -= scriptsTabControl_SelectedIndexChanged;
        }

        void EnableIndexChanged() {
            _indexChangedDisabled = false;
            scriptListBox.SelectedIndexChanged += scriptListBox_SelectedIndexChanged;
            scriptsTabControl.SelectedIndexChanged += scriptsTabControl_SelectedIndexChanged;
        }

        /// <summary>
        /// Drag state: list row pressed, the box the pointer must leave before a list drag starts,
        /// and where a press on the tabs began.
        /// </summary>
        int _dragIndex = -1;
        Rectangle _dragBox = Rectangle.Empty;
        Point _dragStartPosition = Point.Empty;

        /// <summary>
        /// Moves the dragged script to the drop row, or to the end when dropped below the last row,
        /// moving its tab to the same index so the orders stay matched, then shows it.
        /// </summary>
        private void scriptListBox_DragDrop( object sender, DragEventArgs e ) {
            var pos = scriptListBox.PointToClient( new Point( e.X, e.Y ) );
            int index = scriptListBox.IndexFromPoint( pos );
            if ( index < 0 ) {
                index = scriptListBox.Items.Count - 1;
            }
            var script = (ScriptBlock)e.Data.GetData( typeof( ScriptBlock ) );
            // disable index changed stuff until were done swapping items.
            DisableIndexChanged();
            var originalIndex = m_scripts.IndexOf( script );
            var tab = scriptsTabControl.TabPages[originalIndex];
            scriptsTabControl.TabPages.Remove( tab );
            scriptsTabControl.TabPages.Insert( index, tab );
            m_scripts.Remove( script );
            m_scripts.Insert( index, script );
            EnableIndexChanged();

            MakeActive( index );
        }

        void scriptListBox_DragOver( object sender, DragEventArgs e ) {
            e.Effect = DragDropEffects.Move | DragDropEffects.Scroll;
        }

        /// <summary>
        /// The drag box is the system drag size centred on the press point; a press off any row
        /// clears it so no drag can start.
        /// </summary>
        private void scriptListBox_MouseDown( object sender, MouseEventArgs e ) {
            _dragIndex = scriptListBox.IndexFromPoint( e.X, e.Y );
            if ( _dragIndex != ListBox.NoMatches ) {
                var dragSize = SystemInformation.DragSize;
                _dragBox = new Rectangle( new Point( e.X - ( dragSize.Width / 2 ), e.Y - ( dragSize.Height / 2 ) ), dragSize );
            } else {
                _dragBox = Rectangle.Empty;
            }
        }

        private void scriptListBox_MouseMove( object sender, MouseEventArgs e ) {
            if ( !e.Button.HasFlag( MouseButtons.Left ) ) {
                return;
            }
            if ( _dragBox != Rectangle.Empty && !_dragBox.Contains( e.X, e.Y ) ) {
                // Starts the drag only once the pointer leaves the box with the left button held.
                scriptListBox.DoDragDrop( scriptListBox.Items[_dragIndex], DragDropEffects.Move | DragDropEffects.Scroll );
            }
        }

        /// <summary>
        /// Clearing the box ends drag detection; focus returns to the editor so typing goes on
        /// after a click in the list.
        /// </summary>
        private void scriptListBox_MouseUp( object sender, MouseEventArgs e ) {
            _dragBox = Rectangle.Empty;
            if ( m_curScintilla != null ) {
                m_curScintilla.Focus();
            }
        }

        void scriptsTabControl_MouseDown( object sender, MouseEventArgs e ) {
            _dragStartPosition = new Point( e.X, e.Y );
        }

        /// <summary>
        /// Inflating an empty rectangle at the start point by the drag size gives a box twice that
        /// size centred on it, for example size 4x4 at (100, 10) gives x 96 to 104; a tab drag
        /// starts once the pointer leaves it over a tab header.
        /// </summary>
        void scriptsTabControl_MouseMove( object sender, MouseEventArgs e ) {
            if ( e.Button != MouseButtons.Left ) {
                return;
            }
            var dragRect = new Rectangle( _dragStartPosition, Size.Empty );
            dragRect.Inflate( SystemInformation.DragSize );

            var tab = HoverTab();
            if ( tab != null && !dragRect.Contains( e.X, e.Y ) ) {
                scriptsTabControl.DoDragDrop( tab, DragDropEffects.All );
            }
            _dragStartPosition = Point.Empty;
        }

        /// <summary>
        /// As the dragged tab passes over another header the two tabs swap places, and their
        /// m_scripts entries swap too, then the hovered position is activated.
        /// </summary>
        void scriptsTabControl_DragOver( object sender, DragEventArgs e ) {
            var tab = HoverTab();
            if ( tab == null ) {
                _dragStartPosition = Point.Empty;
                e.Effect = DragDropEffects.None;
                return;
            }
            e.Effect = DragDropEffects.Move;

            int newPos = scriptsTabControl.TabPages.IndexOf( tab );

            var dragTab = (TabPage)e.Data.GetData( typeof( TabPage ) );
            int oldPos = scriptsTabControl.TabPages.IndexOf( dragTab );

            DisableIndexChanged();
            scriptsTabControl.TabPages[oldPos] = tab;
            scriptsTabControl.TabPages[newPos] = dragTab;

            var tmp = m_scripts[oldPos];
            var tmp2 = m_scripts[newPos];
            m_scripts[newPos] = tmp;
            m_scripts[oldPos] = tmp2;
            EnableIndexChanged();

            MakeActive( newPos );
        }

        [Conditional( "DEBUG" )]
        void ValidateTabs() {
            for ( int i = 0; i < m_scripts.Count; ++i ) {
                var id = m_scripts[i].Id;
            }
        }

        /// <summary>
        /// Uses the current cursor position instead of event coordinates; returns null when the
        /// pointer is over no tab header.
        /// </summary>
        TabPage HoverTab() {
            for ( int i = 0; i < scriptsTabControl.TabCount; ++i ) {
                if ( scriptsTabControl.GetTabRect( i ).Contains( scriptsTabControl.PointToClient( Cursor.Position ) ) ) {
                    return scriptsTabControl.TabPages[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Activates the tab the user selected unless it is already current.
        /// </summary>
        void scriptsTabControl_SelectedIndexChanged( object sender, EventArgs e ) {
            if ( _indexChangedDisabled ) {
                return;
            }
            var index = scriptsTabControl.TabPages.IndexOf( scriptsTabControl.SelectedTab );
            if ( index >= 0 && m_currentScriptIndex != index ) {
                MakeActive( index );
            }
        }

        void globalFindToolStripMenuItem_Click( object sender, EventArgs e ) {
            FindAll();
        }

        /// <summary>
        /// Looks up the word under the caret with GoToBox.search in the current map data and
        /// focuses the main editor when it reports a match.
        /// </summary>
        void goToIdToolStripMenuItem_Click( object sender, EventArgs e ) {
            var word = m_curScintilla.GetWordFromPosition( m_curScintilla.CurrentPos );
            if (GoToBox.search(word, MapEditor.getMapData())) {
                m_editor.Focus();
            }
        }

        protected override void Dispose( bool disposing ) {
            if ( disposing && ( components != null ) ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Designer layout. tabPage1 created here is removed by the constructor; insertTimer's 1 ms
        /// interval sets the bracket-insert delay.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ScriptEditor ) );
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.fileDropDown = new System.Windows.Forms.ToolStripDropDownButton();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.globalFindToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpButton = new System.Windows.Forms.ToolStripButton();
            this.errorCheckButton = new System.Windows.Forms.ToolStripButton();
            this.lineNumButton = new System.Windows.Forms.ToolStripButton();
            this.showWarningsButton = new System.Windows.Forms.ToolStripButton();
            this.openScriptDialog = new System.Windows.Forms.OpenFileDialog();
            this.scriptListBox = new System.Windows.Forms.ListBox();
            this.saveScriptDialog = new System.Windows.Forms.SaveFileDialog();
            this.insertTimer = new System.Windows.Forms.Timer( this.components );
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.scriptsTabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.goToIdToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.splitContainer1 ) ).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.scriptsTabControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.fileDropDown,
            this.helpButton,
            this.errorCheckButton,
            this.lineNumButton,
            this.showWarningsButton} );
            this.toolStrip1.Location = new System.Drawing.Point( 0, 0 );
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size( 751, 25 );
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // fileDropDown
            // 
            this.fileDropDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.fileDropDown.DropDownItems.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.openToolStripMenuItem,
            this.toolStripSeparator1,
            this.closeToolStripMenuItem,
            this.toolStripSeparator2,
            this.saveToolStripMenuItem,
            this.saveAllToolStripMenuItem,
            this.toolStripSeparator3,
            this.globalFindToolStripMenuItem,
            this.goToIdToolStripMenuItem} );
            this.fileDropDown.Image = ( (System.Drawing.Image)( resources.GetObject( "fileDropDown.Image" ) ) );
            this.fileDropDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.fileDropDown.Name = "fileDropDown";
            this.fileDropDown.Size = new System.Drawing.Size( 38, 22 );
            this.fileDropDown.Text = "File";
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.ShortcutKeys = ( (System.Windows.Forms.Keys)( ( System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N ) ) );
            this.newToolStripMenuItem.Size = new System.Drawing.Size( 206, 22 );
            this.newToolStripMenuItem.Text = "New";
            this.newToolStripMenuItem.Click += new System.EventHandler( this.newToolStripMenuItem_Click );
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeys = ( (System.Windows.Forms.Keys)( ( System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O ) ) );
            this.openToolStripMenuItem.Size = new System.Drawing.Size( 206, 22 );
            this.openToolStripMenuItem.Text = "Open";
            this.openToolStripMenuItem.Click += new System.EventHandler( this.openToolStripMenuItem_Click );
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size( 203, 6 );
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.ShortcutKeys = ( (System.Windows.Forms.Keys)( ( System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.W ) ) );
            this.closeToolStripMenuItem.Size = new System.Drawing.Size( 206, 22 );
            this.closeToolStripMenuItem.Text = "Close";
            this.closeToolStripMenuItem.Click += new System.EventHandler( this.closeToolStripMenuItem_Click );
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size( 203, 6 );
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.ShortcutKeys = ( (System.Windows.Forms.Keys)( ( System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S ) ) );
            this.saveToolStripMenuItem.Size = new System.Drawing.Size( 206, 22 );
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.Click += new System.EventHandler( this.saveToolStripMenuItem_Click );
            // 
            // saveAllToolStripMenuItem
            // 
            this.saveAllToolStripMenuItem.Name = "saveAllToolStripMenuItem";
            this.saveAllToolStripMenuItem.ShortcutKeys = ( (System.Windows.Forms.Keys)( ( ( System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift )
            | System.Windows.Forms.Keys.S ) ) );
            this.saveAllToolStripMenuItem.Size = new System.Drawing.Size( 206, 22 );
            this.saveAllToolStripMenuItem.Text = "Save All";
            this.saveAllToolStripMenuItem.Click += new System.EventHandler( this.saveAllToolStripMenuItem_Click );
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size( 203, 6 );
            // 
            // globalFindToolStripMenuItem
            // 
            this.globalFindToolStripMenuItem.Name = "globalFindToolStripMenuItem";
            this.globalFindToolStripMenuItem.ShortcutKeys = ( (System.Windows.Forms.Keys)( ( ( System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift )
            | System.Windows.Forms.Keys.F ) ) );
            this.globalFindToolStripMenuItem.Size = new System.Drawing.Size( 206, 22 );
            this.globalFindToolStripMenuItem.Text = "Global Find";
            this.globalFindToolStripMenuItem.Click += new System.EventHandler( this.globalFindToolStripMenuItem_Click );
            // 
            // goToIdToolStripMenuItem
            // 
            this.goToIdToolStripMenuItem.Name = "goToIdToolStripMenuItem";
            this.goToIdToolStripMenuItem.ShortcutKeys = ( (System.Windows.Forms.Keys)( ( ( System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift )
            | System.Windows.Forms.Keys.G ) ) );
            this.goToIdToolStripMenuItem.Size = new System.Drawing.Size( 206, 22 );
            this.goToIdToolStripMenuItem.Text = "Go To Id";
            this.goToIdToolStripMenuItem.Click += new System.EventHandler( this.goToIdToolStripMenuItem_Click );
            // 
            // helpButton
            // 
            this.helpButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.helpButton.Image = ( (System.Drawing.Image)( resources.GetObject( "helpButton.Image" ) ) );
            this.helpButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new System.Drawing.Size( 36, 22 );
            this.helpButton.Text = "Help";
            this.helpButton.Click += new System.EventHandler( this.helpButton_Click );
            // 
            // errorCheckButton
            // 
            this.errorCheckButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.errorCheckButton.Image = ( (System.Drawing.Image)( resources.GetObject( "errorCheckButton.Image" ) ) );
            this.errorCheckButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.errorCheckButton.Name = "errorCheckButton";
            this.errorCheckButton.Size = new System.Drawing.Size( 72, 22 );
            this.errorCheckButton.Text = "Error Check";
            this.errorCheckButton.Click += new System.EventHandler( this.errorCheckButton_Click );
            // 
            // lineNumButton
            // 
            this.lineNumButton.CheckOnClick = true;
            this.lineNumButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lineNumButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.lineNumButton.Name = "lineNumButton";
            this.lineNumButton.Size = new System.Drawing.Size( 68, 22 );
            this.lineNumButton.Text = "Line Nums";
            this.lineNumButton.ToolTipText = "Toggle line number display";
            this.lineNumButton.Click += new System.EventHandler( this.lineNumButton_Click );
            // 
            // showWarningsButton
            // 
            this.showWarningsButton.CheckOnClick = true;
            this.showWarningsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.showWarningsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.showWarningsButton.Name = "showWarningsButton";
            this.showWarningsButton.Size = new System.Drawing.Size( 93, 22 );
            this.showWarningsButton.Text = "Show Warnings";
            this.showWarningsButton.ToolTipText = "Toggle whether to show warnings during error check";
            // 
            // openScriptDialog
            // 
            this.openScriptDialog.RestoreDirectory = true;
            this.openScriptDialog.FileOk += new System.ComponentModel.CancelEventHandler( this.openScriptDialog_FileOk );
            // 
            // scriptListBox
            // 
            this.scriptListBox.AllowDrop = true;
            this.scriptListBox.BackColor = System.Drawing.Color.DimGray;
            this.scriptListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scriptListBox.Font = new System.Drawing.Font( "Lucida Console", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.scriptListBox.ForeColor = System.Drawing.Color.LightGray;
            this.scriptListBox.FormattingEnabled = true;
            this.scriptListBox.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.scriptListBox.ItemHeight = 15;
            this.scriptListBox.Location = new System.Drawing.Point( 0, 0 );
            this.scriptListBox.Name = "scriptListBox";
            this.scriptListBox.Size = new System.Drawing.Size( 148, 494 );
            this.scriptListBox.TabIndex = 4;
            this.scriptListBox.SelectedIndexChanged += new System.EventHandler( this.scriptListBox_SelectedIndexChanged );
            this.scriptListBox.DragDrop += new System.Windows.Forms.DragEventHandler( this.scriptListBox_DragDrop );
            this.scriptListBox.DragOver += new System.Windows.Forms.DragEventHandler( this.scriptListBox_DragOver );
            this.scriptListBox.MouseDown += new System.Windows.Forms.MouseEventHandler( this.scriptListBox_MouseDown );
            this.scriptListBox.MouseMove += new System.Windows.Forms.MouseEventHandler( this.scriptListBox_MouseMove );
            this.scriptListBox.MouseUp += new System.Windows.Forms.MouseEventHandler( this.scriptListBox_MouseUp );
            // 
            // saveScriptDialog
            // 
            this.saveScriptDialog.Filter = "Script Files|*.txt";
            this.saveScriptDialog.RestoreDirectory = true;
            this.saveScriptDialog.FileOk += new System.ComponentModel.CancelEventHandler( this.saveScriptDialog_FileOk );
            // 
            // insertTimer
            // 
            this.insertTimer.Interval = 1;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
            | System.Windows.Forms.AnchorStyles.Left )
            | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.splitContainer1.Location = new System.Drawing.Point( 12, 28 );
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add( this.scriptsTabControl );
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add( this.scriptListBox );
            this.splitContainer1.Size = new System.Drawing.Size( 727, 494 );
            this.splitContainer1.SplitterDistance = 575;
            this.splitContainer1.TabIndex = 5;
            // 
            // scriptsTabControl
            // 
            this.scriptsTabControl.AllowDrop = true;
            this.scriptsTabControl.Controls.Add( this.tabPage1 );
            this.scriptsTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scriptsTabControl.Location = new System.Drawing.Point( 0, 0 );
            this.scriptsTabControl.Name = "scriptsTabControl";
            this.scriptsTabControl.SelectedIndex = 0;
            this.scriptsTabControl.Size = new System.Drawing.Size( 575, 494 );
            this.scriptsTabControl.TabIndex = 0;
            this.scriptsTabControl.SelectedIndexChanged += new System.EventHandler( this.scriptsTabControl_SelectedIndexChanged );
            this.scriptsTabControl.DragOver += new System.Windows.Forms.DragEventHandler( this.scriptsTabControl_DragOver );
            this.scriptsTabControl.MouseDown += new System.Windows.Forms.MouseEventHandler( this.scriptsTabControl_MouseDown );
            this.scriptsTabControl.MouseMove += new System.Windows.Forms.MouseEventHandler( this.scriptsTabControl_MouseMove );
            // 
            // tabPage1
            // 
            this.tabPage1.Location = new System.Drawing.Point( 4, 22 );
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding( 3 );
            this.tabPage1.Size = new System.Drawing.Size( 567, 468 );
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // ScriptEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 751, 534 );
            this.Controls.Add( this.splitContainer1 );
            this.Controls.Add( this.toolStrip1 );
            this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
            this.Name = "ScriptEditor";
            this.Text = "ScriptEditor";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler( this.ScriptEditor_FormClosed );
            this.toolStrip1.ResumeLayout( false );
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout( false );
            this.splitContainer1.Panel2.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)( this.splitContainer1 ) ).EndInit();
            this.splitContainer1.ResumeLayout( false );
            this.scriptsTabControl.ResumeLayout( false );
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        /// <summary>
        /// Container that owns insertTimer; disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton helpButton;
        private System.Windows.Forms.ToolStripButton errorCheckButton;
        private System.Windows.Forms.OpenFileDialog openScriptDialog;
        private System.Windows.Forms.ToolStripDropDownButton fileDropDown;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ListBox scriptListBox;
        private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.SaveFileDialog saveScriptDialog;
        private System.Windows.Forms.ToolStripMenuItem saveAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton lineNumButton;
        private System.Windows.Forms.Timer insertTimer;
        private System.Windows.Forms.ToolStripButton showWarningsButton;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TabControl scriptsTabControl;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem globalFindToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem goToIdToolStripMenuItem;
    }
}
