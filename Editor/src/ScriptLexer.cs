/*
 * Syntax-highlights script text in a Scintilla control that uses container lexing. Init sets the
 * colours, the error indicator and the error marker, then builds the ordered regex table.
 * StyleNeeded moves the requested range back to the last "--[[" or line-ending "{" and passes it
 * to StyleSection. StyleSection walks the text one token at a time: block comments go to
 * StyleCommentMulti, and everything else goes to the first anchored regex that matches. Each
 * styler returns how many characters it coloured, so the walk knows how far to advance. The
 * keyword patterns are built from the script enums' names and from the documented parameter names.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using ScintillaNET;
using FENRELIX;
using System;
using System.Linq;

namespace Editor
{
	public static class ScriptLexer
	{
		private const int DEFAULT_STYLE = 17;
		private const int TRIGGER_STYLE = 11;
		private const int ACTION_STYLE = 12;
		private const int SYMBOL_STYLE = 13;
		private const int NUMBER_STYLE = 14;
		private const int COMMENT_STYLE = 15;
		private const int PARAM_STYLE = 16;
		private const int BRACKET_STYLE = 18;
		private const int CONDITION_STYLE = 19;
		private const int STRING_STYLE = 20;
		private const int LUAFUNC_STYLE = 21;

		/// <summary>
		/// Both constants are 0 because Init sets up indicator 0 as the red squiggle and marker 0
		/// as the margin arrow, so callers use these to reach the same indices.
		/// </summary>
		public const int SYNTAX_ERROR = 0;
		public const int ERROR_MARKER = 0;

		private struct StyleInfo
		{
			public Regex Regex; public int Style;
			public StyleInfo(Regex r, int s)
			{
				Regex = r;
				Style = s;
			}
		}

		/// <summary>
		/// StyleSection tries these in list order. The list stays null until Init calls InitStyles,
		/// so styling before Init fails at the foreach.
		/// </summary>
		private static List<StyleInfo> Styles;

		private static Regex RegexFromKeywords(IEnumerable<string> keywords)
		{
			// The \G anchor makes each pattern match only at the exact offset StyleSection passes
			// in, never further along the text. An empty keyword list would give \G\b()\b, which
			// can match zero characters, so it gets a pattern that never matches instead.
			string[] list = keywords.ToArray();
			return new Regex(list.Length == 0 ? "(?!)" : string.Format(@"\G\b({0})\b",
				string.Join("|", list)));
		}

		/// <summary>
		/// Gathers the public property names of each given type, in order, without removing
		/// duplicates. It is used to highlight Script's property names as parameters.
		/// </summary>
		public static IEnumerable<string> KeywordsFromProperties(params Type[] types)
		{
			List<string> keyWords = new List<string>();

			foreach (Type t in types)
			{
				keyWords.AddRange(t.GetProperties().Select(p => p.Name));
			}

			return keyWords;
		}

		/// <summary>
		/// The first matching pattern wins. Keyword patterns must therefore come before RegIdName,
		/// which would otherwise take every identifier; for example, "true" gets the number colour
		/// only because RegBoolLiteral comes first. The final \G. entry makes sure a character no
		/// earlier pattern claims, such as "_", still moves the walk on by one.
		/// </summary>
		private static void InitStyles()
		{
			// Order matters
			Styles = new List<StyleInfo>()
			{
				// Comments
				new StyleInfo(RegSingleLineComment, COMMENT_STYLE),
				// Triggers
				new StyleInfo(RegTriggers, TRIGGER_STYLE),
				// Imports
				new StyleInfo(RegImport, TRIGGER_STYLE),
				// Actions
				new StyleInfo(RegAction, ACTION_STYLE),
				// Lua Functions
				new StyleInfo(RegLuaFunc, LUAFUNC_STYLE),
				// Conditions
				new StyleInfo(RegCondition, CONDITION_STYLE),
				new StyleInfo(RegCondition2, CONDITION_STYLE),
				// Lua Keywords
				new StyleInfo(RegLuaKeywords, SYMBOL_STYLE),
				// Script Parameters
				new StyleInfo(RegScriptParams, PARAM_STYLE),
				new StyleInfo(RegExtraScriptParams, PARAM_STYLE),
				// Bools
				new StyleInfo(RegBoolLiteral, NUMBER_STYLE),
				// Strings
				new StyleInfo(RegStringLiteral, STRING_STYLE),
				// Other id's
				new StyleInfo(RegIdName, DEFAULT_STYLE),
				// Numbers
				new StyleInfo(RegNumberLiteral, NUMBER_STYLE),

				// Whitespace
				new StyleInfo(RegWhiteSpace, DEFAULT_STYLE),

				// Symbols
				new StyleInfo(RegSymbols, SYMBOL_STYLE),
				// catch all
				new StyleInfo() {Regex = new Regex(@"\G."), Style = DEFAULT_STYLE}
			};
		}

		public static void Init(Scintilla scintilla)
		{
			scintilla.Indentation.SmartIndentType = SmartIndent.Simple;
			// Container lexing leaves all styling to the host, so no token colours appear unless
			// StyleNeeded or StyleSection runs.
			scintilla.Lexing.LexerName = "container";
			scintilla.Lexing.Lexer = Lexer.Container;
			// Basic setup
			Color bgColor = Color.FromArgb(45, 45, 45);
			scintilla.BackColor = bgColor;
			scintilla.ForeColor = Color.LightGray;

			// Gives all 32 style numbers the dark background and the control font before the token
			// colours below override some of them.
			for (int i = 0; i < 32; i++)
			{
				scintilla.Styles[i].ForeColor = Color.LightGray;
				scintilla.Styles[i].BackColor = bgColor;
				scintilla.Styles[i].Font = scintilla.Font;
			}
			scintilla.Styles.BraceLight.Font = scintilla.Font;
			scintilla.Styles.BraceLight.BackColor = Color.FromArgb(65, 65, 65);
			scintilla.Styles.BraceBad.Font = scintilla.Font;
			scintilla.Styles.BraceBad.BackColor = Color.FromArgb(65, 65, 65);

			scintilla.Styles[DEFAULT_STYLE].ForeColor = Color.LightGray;
			scintilla.Styles[PARAM_STYLE].ForeColor = Color.FromArgb(131, 200, 234);
			scintilla.Styles[TRIGGER_STYLE].ForeColor = Color.FromArgb(255, 127, 182);
			scintilla.Styles[SYMBOL_STYLE].ForeColor = Color.Orange;
			scintilla.Styles[ACTION_STYLE].ForeColor = Color.FromArgb(255, 233, 127);
			scintilla.Styles[LUAFUNC_STYLE].ForeColor = Color.FromArgb(233, 182, 127);
			scintilla.Styles[COMMENT_STYLE].ForeColor = Color.FromArgb(103, 206, 115);
			scintilla.Styles[NUMBER_STYLE].ForeColor = Color.LightSalmon;
			scintilla.Styles[BRACKET_STYLE].ForeColor = Color.LightGray;
			scintilla.Styles[CONDITION_STYLE].ForeColor = Color.Turquoise;
			scintilla.Styles[STRING_STYLE].ForeColor = Color.LightCoral;

			// error display style    
			scintilla.Indicators[0].Color = Color.Red;
			scintilla.Indicators[0].Style = IndicatorStyle.Squiggle;
			scintilla.Indicators[0].IsDrawnUnder = true;

			// error margin style
			scintilla.Markers[0].Symbol = MarkerSymbol.ShortArrow;
			scintilla.Markers[0].ForeColor = Color.DarkRed;
			scintilla.Markers[0].BackColor = Color.Red;

			// auto complete style
			scintilla.Styles.CallTip.ForeColor = Color.LightGray;
			scintilla.Styles.CallTip.BackColor = Color.FromArgb(35, 35, 35);
			scintilla.Styles.CallTip.Font = scintilla.Font;

			// The regex table is built last, so once Init returns, StyleSection never sees Styles
			// as null.
			InitStyles();
		}

		/// <summary>
		/// Depending on handwritten comments in script allows style to be fixed up to last multi line comment.
		/// Otherwise will fix up style from start of current line.
		/// </summary>
		private static int FindLastMultiLine(string text)
		{
			int commentLoc = text.LastIndexOf("--[[");
			int gameStart = text.LastIndexOf("{\r\n");
			int gameStart2 = text.LastIndexOf("{\n");
			return Math.Max(commentLoc, Math.Max(gameStart, gameStart2));
		}

		public static void StyleNeeded(Scintilla scintilla, Range range)
		{
			// Everything before the first requested line is searched, so styling can restart at a
			// block comment that may still be open.
			var octxt = scintilla.GetRange(0, range.StartingLine.StartPosition).Text;
			int sStart = FindLastMultiLine(octxt);
			int stylepos = sStart >= 0 ? sStart : range.StartingLine.StartPosition;
			int start = range.StartingLine.StartPosition;
			// max is the end of the last line, which is as far as a block comment scan may reach.
			int max = scintilla.Lines[scintilla.Lines.Count - 1].StartPosition + scintilla.Lines[scintilla.Lines.Count - 1].Length;

			// Leaves start at the end of the ending line. For example, lines of length 5 and 7
			// starting at 10 give an end of 22.
			for (var i = range.StartingLine; i.Number <= range.EndingLine.Number; i = i.Next)
			{
				start += i.Length;
			}
			StyleSection(scintilla, stylepos, start, max);
		}

		/// <summary>
		/// Ordinal check that test occurs at offset start of text. It returns false when fewer
		/// characters remain, so a trailing "--[" never matches "--[[".
		/// </summary>
		private static bool SubstringMatch(string text, string test, int start)
		{
			if (text.Length - start < test.Length)
			{
				return false;
			}

			for (int i = 0; i < test.Length; i++)
			{
				if (test[i] != text[start + i])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The range must begin at a token boundary, because pos only ever advances by matched
		/// lengths. Block comments are checked before the table so the single-line comment pattern
		/// does not take "--[[". A block comment's length may carry pos past end, which ends the
		/// loop.
		/// </summary>
		public static void StyleSection(Scintilla scintilla, int start, int end, int max)
		{
			int pos = start;
			string text = scintilla.GetRange(start, end).Text;
			while (pos < end)
			{
				if (SubstringMatch(text, "--[[", pos - start))
				{
					pos += StyleCommentMulti(scintilla, pos, end, max);
				}
				else
				{
					foreach (StyleInfo s in Styles)
					{
						// Offsets into text are pos - start because text begins at start, while
						// the positions given to Scintilla stay absolute.
						if (s.Regex.IsMatch(text, pos - start))
						{
							pos += StyleRegex(scintilla, text, s, start, pos);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs the match again at the same offset to get its length, styles exactly that many
		/// characters from pos, and returns the length so StyleSection can skip past the token.
		/// </summary>
		private static int StyleRegex(Scintilla scintilla, string text, StyleInfo style, int start, int pos)
		{
			string m = style.Regex.Match(text, pos - start).Value;
			((INativeScintilla)scintilla).StartStyling(pos, 31);
			((INativeScintilla)scintilla).SetStyling(m.Length, style.Style);
			return m.Length;
		}

		/// <summary>
		/// Reads up to max rather than end, so a comment that runs past the requested range is
		/// still coloured in full. The scan stops after "]]", or after a newline followed by "}"
		/// and a line break. For "--[[ a ]]x" it finds "]]" at 7, sets i to 9 and leaves "x" for
		/// the regex table. For "\n}\r\n" it styles three characters and leaves the last newline.
		/// </summary>
		private static int StyleCommentMulti(Scintilla scintilla, int start, int end, int max)
		{
			string text = scintilla.GetRange(start, max).Text;
			int i = 0;
			for (; i < text.Length - 1; i++)
			{
				if (text[i] == ']' && text[i + 1] == ']')
				{
					i += 2;
					break;
				}
				else if (i < text.Length - 2 && text[i] == '\n' && text[i+1] == '}')
				{
					if (text[i + 2] == '\r' || text[i + 2] == '\n')
					{
						i += 3;
						break;
					}
				}
			}

			((INativeScintilla)scintilla).StartStyling(start, 31);
			((INativeScintilla)scintilla).SetStyling(i, COMMENT_STYLE);
			return i;
		}

		/// <summary>
		/// Both arrays are declared above the regex fields that use them because static
		/// initializers run in text order. If they were moved below, RegLuaKeywords and
		/// RegExtraScriptParams would be built from null.
		/// </summary>
		public static string[] LUA_RESERVED_WORDS = {
			"and", "break", "do", "else", "elseif", "end", "for", "function",
			"if", "in", "local", "nil", "not", "or", "repeat", "return", "then",
			"until", "while",
			"wait", "waitPauseForPlanning", "waitScreenTime", "waitUntil",
			"notify", "notifyExistingWaiters", "thread", "dispatch"
		};
		public static string[] EXTRA_PARAMS =
		{
			"RequiredFlag", "RequiredFalseFlag", "RequiredCounter", "Name", "Id",
			"DestinationName", "DestinationId", "Delay", "DelayMin", "DelayMax"
		};

		private static Regex RegWhiteSpace = new Regex(@"\G\s+");
		/// <summary>
		/// The dot does not match a newline, so "//" and "--" comments end at the line break, and
		/// the whitespace pattern then takes the break.
		/// </summary>
		private static Regex RegSingleLineComment = new Regex(@"\G(/{2,}|-{2,}).*");
		private static Regex RegTriggers = RegexFromKeywords(Enum.GetNames(typeof(Script.Trigger)));
		private static Regex RegImport = new Regex(@"\G(Import|Using)");
		/// <summary>
		/// IsUnimplementedAction splits the action names, so each name gets exactly one of the
		/// action and Lua-function colours.
		/// </summary>
		private static Regex RegAction = RegexFromKeywords(Enum.GetNames(typeof(ScriptAction.Action)).Where(i => !ScriptAction.IsUnimplementedAction(i)));
		private static Regex RegLuaFunc = RegexFromKeywords(Enum.GetNames(typeof(ScriptAction.Action)).Where(i => ScriptAction.IsUnimplementedAction(i)));
		private static Regex RegCondition = RegexFromKeywords(Enum.GetNames(typeof(ScriptCondition.Condition)));
		/// <summary>
		/// Matches "triggerArgs", "triggerArgs.name" or "triggerArgs.triggeredById" as one token.
		/// </summary>
		private static Regex RegCondition2 = new Regex(@"\G\btriggerArgs[.]?(triggeredById|name)?\b");
		private static Regex RegBoolLiteral = new Regex(@"\G\b(false|true)\b");
		/// <summary>
		/// Matches "42" and "3.14" each as a single token.
		/// </summary>
		private static Regex RegNumberLiteral = new Regex(@"\G\b(([0-9]+)?\.)?[0-9]+\b");
		private static Regex RegSymbols = new Regex(@"\G[^A-Za-z0-9_ \f\n\r\t\v]");
		private static Regex RegLuaKeywords = RegexFromKeywords(LUA_RESERVED_WORDS);
		private static Regex RegScriptParams = RegexFromKeywords(ScriptMeta.GetAllParams());
		private static Regex RegExtraScriptParams = RegexFromKeywords(KeywordsFromProperties(typeof(Script)).Concat(EXTRA_PARAMS));
		/// <summary>
		/// Matches a double-quoted run with no inner quote. An unclosed quote fails here and falls
		/// through to RegSymbols.
		/// </summary>
		private static Regex RegStringLiteral = new Regex("\\G\\\"[^\\\"]*\\\"");
		/// <summary>
		/// Identifiers must start with a letter. Keywords such as "end" never reach this pattern
		/// because earlier entries claim them.
		/// </summary>
		private static Regex RegIdName = new Regex("\\G\\b[A-Za-z][A-Za-z0-9_]*\\b");
	}
}
