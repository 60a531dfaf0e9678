/*
 * Static helpers that build small modal dialogs in code: a text prompt with OK and Cancel, a text
 * prompt with OK only, a four-way yes/no/all chooser, and thin MessageBox wrappers. All the
 * hand-built forms share one lazily created Font. The cancellable prompt is split into building
 * and showing, so a caller can change the form between CreatePromptWithCancel and
 * PromptWithCancel. The second call finds the text box again by the control name held in TextBox.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Valvanix.ToolsUI
{
	public static class Dialog
	{
		private static Font s_font;

		/// <summary>
		/// Name given to the cancellable prompt's text box; PromptWithCancel looks the box up by
		/// this key.
		/// </summary>
		public const string TextBox = "TextBox";
		/// <summary>
		/// Created on first read and then shared by every dialog built here.
		/// </summary>
		public static Font Font { get { return s_font ?? (s_font = new Font(FontFamily.GenericSansSerif, 9.25F, FontStyle.Regular, GraphicsUnit.Point)); } }

		public static Form CreatePromptWithCancel(string text, string caption, string defaultText)
		{
			var prompt =
				new Form
				{
					FormBorderStyle = FormBorderStyle.FixedToolWindow,
					StartPosition = FormStartPosition.CenterParent,
					ControlBox = false,
					MaximizeBox = false,
					MinimizeBox = false,
					Width = 500,
					Height = 200,
					Text = caption,
					Font = Font,
				};

			var label =
				new Label
				{
					Left = 50,
					Top = 20,
					Width = 400,
					Text = text
				};

			var textBox =
				new TextBox
				{
					Name = TextBox,
					Left = 50,
					Top = 50,
					Width = 400,
					Text = defaultText
				};

			var okButton =
				new Button
				{
					Text = "Ok",
					Left = 250,
					Width = 100,
					Height = 32,
					Top = 80,
				};

			okButton.Click +=
				(sender, e) =>
				{
					// DialogResult is set before Close so ShowDialog returns OK.
					prompt.DialogResult = DialogResult.OK;
					prompt.Close();
				};

			var cancelButton =
				new Button
				{
					Text = "Cancel",
					Left = 350,
					Width = 100,
					Height = 32,
					Top = 80,
				};

			cancelButton.Click +=
				(sender, e) =>
				{
					prompt.DialogResult = DialogResult.Cancel;
					prompt.Close();
				};

			// Enter triggers OK and Escape triggers Cancel.
			prompt.AcceptButton = okButton;
			prompt.CancelButton = cancelButton;

			prompt.Controls.Add(okButton);
			prompt.Controls.Add(cancelButton);
			prompt.Controls.Add(label);
			prompt.Controls.Add(textBox);

			// Focus is given once the form is shown, because a control can't take focus before its
			// form is visible.
			prompt.Shown += (sender, e) => { textBox.Focus(); };

			return prompt;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static DialogResult PromptWithCancel(Form prompt, out string value)
		{
			// Blocks until the dialog closes. The text is read back whether the user confirmed or
			// cancelled, so callers must check the returned result.
			DialogResult rt = prompt.ShowDialog();
			// If the text box was removed or renamed after creation, tBox is null and the next
			// line throws.
			var tBox = prompt.Controls[TextBox] as TextBox;
			value = tBox.Text;
			return rt;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static DialogResult PromptWithCancel(string text, string caption, string defaultText, out string value)
		{
			return PromptWithCancel(CreatePromptWithCancel(text, caption, defaultText), out value);
		}

		/// <summary>
		/// Shows an OK-only prompt and returns the text box contents however the dialog was closed.
		/// </summary>
		public static string Prompt(string text, string caption, string defaultText)
		{
			var prompt =
				new Form
				{
					FormBorderStyle = FormBorderStyle.FixedToolWindow,
					StartPosition = FormStartPosition.CenterParent,
					ControlBox = false,
					MaximizeBox = false,
					MinimizeBox = false,
					Width = 500,
					Height = 200,
					Text = caption,
					Font = Font,
				};

			var label =
				new Label
				{
					Left = 50,
					Top = 20,
					Width = 400,
					Text = text
				};

			var textBox =
				new TextBox
				{
					Left = 50,
					Top = 50,
					Width = 400,
					Text = defaultText
				};

			var okButton =
				new Button
				{
					Text = "Ok",
					Left = 350,
					Width = 100,
					Top = 80,
				};

			okButton.Click +=
				(sender, e) =>
				{
					prompt.Close();
				};

			prompt.AcceptButton = okButton;

			prompt.Controls.Add(okButton);
			prompt.Controls.Add(label);
			prompt.Controls.Add(textBox);

			prompt.Shown += (sender, e) => { textBox.Focus(); };


			prompt.ShowDialog();
			return textBox.Text;
		}

		/// <summary>
		/// Returns Cancel when the dialog closes without a button click, since no button has set
		/// result.
		/// </summary>
		public static DialogResultEx YesNoToAll(string prompt, string title)
		{
			var result = DialogResultEx.Cancel;

			var dialog =
				new Form
				{
					FormBorderStyle = FormBorderStyle.FixedToolWindow,
					StartPosition = FormStartPosition.CenterParent,
					TopMost = true,
					TopLevel = true,
					ControlBox = false,
					MaximizeBox = false,
					MinimizeBox = false,
					Width = 500,
					Height = 200,
					Text = title,
					Font = Font,
				};

			int left = 16;
			// Every button sits in one row at y = 120.
			const int top = 120;

			var label =
				new Label
				{
					Left = left,
					Top = 16,
					Width = 500,
					Height = 64,
					Text = prompt
				};

			// Math.Max(16, 100) is always 100. With 96 added per button, the buttons start at x
			// 100, 196, 292 and 388, and the last ends at 468, inside the 500-wide form.
			left = Math.Max(16, 100);

			var yesButton =
				new Button
				{
					Text = "&Yes",
					Left = left,
					Top = top,
					Width = 80,
					Height = 32,
				};

			yesButton.Click +=
				(sender, e) =>
				{
					result = DialogResultEx.Yes;
					dialog.Close();
				};

			left += 80 + 16;

			var noButton =
				new Button
				{
					Text = "&No",
					Left = left,
					Top = top,
					Width = 80,
					Height = 32,
				};

			noButton.Click +=
				(sender, e) =>
				{
					result = DialogResultEx.No;
					dialog.Close();
				};

			left += 80 + 16;

			var allButton =
				new Button
				{
					Text = "Yes To &All",
					Left = left,
					Top = top,
					Width = 80,
					Height = 32,
				};

			allButton.Click +=
				(sender, e) =>
				{
					result = DialogResultEx.YesToAll;
					dialog.Close();
				};

			left += 80 + 16;

			var noAllButton =
				new Button
				{
					Text = "No &To All",
					Left = left,
					Top = top,
					Width = 80,
					Height = 32,
				};

			noAllButton.Click +=
				(sender, e) =>
				{
					result = DialogResultEx.NoToAll;
					dialog.Close();
				};

			dialog.Controls.Add(label);
			dialog.Controls.Add(yesButton);
			dialog.Controls.Add(noButton);
			dialog.Controls.Add(allButton);
			dialog.Controls.Add(noAllButton);

			dialog.ShowDialog();

			return result;
		}

		public static DialogResult YesNo(string prompt, string title)
		{
			// Returns whichever button the user pressed; YesNoCancel below works the same with a
			// third button.
			return MessageBox.Show(prompt, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
		}

		public static DialogResult YesNoCancel(string prompt, string title)
		{
			return MessageBox.Show(prompt, title, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
		}

		public static void Error(string text, string title)
		{
			// Error, Warning and Info differ only in their icon and return nothing.
			MessageBox.Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void Warning(string text, string title)
		{
			MessageBox.Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		public static void Info(string text, string title)
		{
			MessageBox.Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
