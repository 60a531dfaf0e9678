/*
 * Turns a fatal exception into the text shown to the player, using a tailored message for a few
 * recognised failures and otherwise a raw dump of the exception chain. The checks run in order and
 * the first match wins. So an audio error wrapped as the inner exception takes priority over
 * whatever type the outer exception has.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;
using System.Globalization;

namespace Game.Windows
{
    public static class ErrorMessaging
    {
        /// <summary>
        /// ex must be non-null, since its InnerException is read at once. Only the audio case looks
        /// at InnerException; the graphics and persistence cases test ex itself.
        /// </summary>
        public static string FromException(Exception ex)
        {
            // Matches only when the audio exception is wrapped one level deep; an audio exception
            // passed in directly falls through to the later branches.
            if (ex.InnerException is FENRELIX.Code.Audio.AudioDriverUpgradeException)
            {
                FENRELIX.Code.Audio.AudioDriverUpgradeException audioEx = ex.InnerException as FENRELIX.Code.Audio.AudioDriverUpgradeException;
                var sb = new StringBuilder();
                sb.AppendLine("We're sorry, the game has encountered a fatal audio initialization error.");
                sb.AppendLine();
                sb.AppendLine(audioEx.Message);
                sb.AppendLine();
                sb.AppendLine("This may be caused by out of date audio drivers, a corrupt audio file, or unusual audio output settings");
                sb.AppendLine("Please try:");
                sb.AppendLine();
                sb.AppendLine("1. Updating your audio drivers.");
                sb.AppendLine("2. Verifying the integrity of your game cache.");
                sb.AppendLine("3. Check your mixer settings and unplug any unused audio devices.");
                return sb.ToString();
            }
            else if (ex is UnsupportedRendererVersionException)
            {
                var sb = new StringBuilder();
                // AppendFormat adds no line break, so each AppendFormat is followed by one
                // AppendLine to end the line and a second one to leave a blank line.
                sb.AppendFormat("We're sorry, your system's graphics card does not meet the minimum requirement necessary to run {0}.", "Pyre");
                sb.AppendLine();
                sb.AppendLine();
                // The exception's Message text is printed as the detected version.
                sb.AppendFormat("Detected OpenGL version: {0}.", ex.Message);
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendFormat("{0} requires at least 1GB of VRAM and support for OpenGL 4.2 or higher", "Pyre");
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine("Some systems may have multiple graphics cards. Please verify if a faster card is available in your system's display settings and that your graphics drivers are up to date.");
                return sb.ToString();
            }
            else if (ex is UnsupportedCardException)
            {
                var sb = new StringBuilder();
                sb.AppendFormat("We're sorry, your system's graphics card does not meet the minimum requirement necessary to run {0}.", "Pyre");
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendFormat("Detected graphics card: {0}.", (ex as UnsupportedCardException).CardName);
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendFormat("{0} requires at least 1GB of VRAM and support for OpenGL 4.2 or higher", "Pyre");
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine("Some systems may have multiple graphics cards. Please verify if a faster card is available in your system's display settings.");
                return sb.ToString();
            }
            else if (ex is FENRELIX.LoadPersistenceException && CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "zh")
            {
                var sb = new StringBuilder();
                sb.AppendLine("抱歉,如果你有打中文补丁可能跟你的云存档有问题。");
                sb.AppendLine();
                sb.AppendLine("请你试试看删掉而禁用云存档。");
                sb.AppendLine();
                sb.AppendLine("希望这个方法帮助你解决问题。");
                sb.AppendLine();
                sb.AppendLine(ex.ToString());
                return sb.ToString();
            }
            else
            {
                // Walks the InnerException chain, joining each Message with a blank line. For an
                // outer "A" wrapping "B", the text becomes "A", a blank line, "B", a newline, then
                // B's stack trace.
                Exception exception = ex;
                string text = exception.Message;
                while (exception.InnerException != null)
                {
                    exception = exception.InnerException;
                    text += Environment.NewLine + Environment.NewLine + exception.Message;
                }
                text += Environment.NewLine;
                // Only the innermost exception's stack trace is added, because the loop leaves
                // exception pointing at the last link.
                text += exception.StackTrace;
                return text;
            }
        }
    }
}
