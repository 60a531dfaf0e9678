/*
 * Queued text draw that copies the caller's text into its own preallocated StringBuilder when
 * StringDrawable is set, and passes the stored drawable to DrawManager.DoDrawString on Run.
 */
using FENRELIX.Code.Helpers;
using System.Text;

namespace FENRELIX.Rendering
{
    public sealed class RenderCommandDrawString
    {
        public DrawManager.StringDrawable StringDrawable
        {
            get => _stringDrawable;
            set
            {
                // Clearing and appending reuses the builder's capacity; pointing Text at it keeps
                // later edits to the caller's builder out of this command.
                _stringBuilder.Length = 0;
                _stringBuilder.Append(value.Text, 0, value.Text.Length);
                _stringDrawable = value;
                _stringDrawable.Text = _stringBuilder;
            }
        }

        public void Run()
        {
            DrawManager.DoDrawString(StringDrawable);
        }

        private StringBuilder _stringBuilder = new StringBuilder(Constants.MaxStringSize);

        private DrawManager.StringDrawable _stringDrawable;
    }
}
