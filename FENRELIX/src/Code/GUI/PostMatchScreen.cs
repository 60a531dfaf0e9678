/*
 * Builds the post-match menu screen. After the base menu setup it creates the back element,
 * background, title and cancel button, then adds four animation slots and a foreground image, and
 * sets up the info panel. It then loads a style file to configure the screen. Components are
 * created before the style file is loaded, and default slide-animation targets are recorded only
 * after loading, so the order of steps in Init matters.
 */
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.GUI
{
    internal class PostMatchScreen : MenuScreen
    {
        private GUIComponentAnimation m_char1;
        private GUIComponentAnimation m_char_splitter;
        private GUIComponentAnimation m_char2;
        private GUIComponentAnimation m_char3;
        private GUIComponentImage m_foreground;

        public GUIComponentAnimation Character1
        {
            get { return m_char1; }
            set { m_char1 = value; }
        }

        public GUIComponentAnimation CharacterSplitter
        {
            get { return m_char_splitter; }
            set { m_char_splitter = value; }
        }

        public GUIComponentAnimation Character2
        {
            get { return m_char2; }
            set { m_char2 = value; }
        }

        public GUIComponentAnimation Character3
        {
            get { return m_char3; }
            set { m_char3 = value; }
        }

        public GUIComponentImage Foreground
        {
            get { return m_foreground; }
            set { m_foreground = value; }
        }

        public override void Init(ScreenManager screenManager, string styleXML = null)
        {
            base.Init(screenManager, styleXML);

            CreateBack(1f);

            CreateBackground(null);
            TitleText = createTitleText(this);
            CancelButton = createCancelButton(this);

            // Each property is assigned inside the addComponent call, so the same instance is both
            // registered with the screen and reachable through its property.
            addComponent(Character1 = new GUIComponentAnimation());
            addComponent(CharacterSplitter = new GUIComponentAnimation());
            addComponent(Character2 = new GUIComponentAnimation());
            addComponent(Character3 = new GUIComponentAnimation());

            addComponent(Foreground = new GUIComponentImage());

            setupInfoPanel();

            // A null or empty style name falls back to the default, so Init(screenManager) loads
            // Content\Game\GUI\PostMatchScreen.xml.
            if (string.IsNullOrEmpty(styleXML))
            {
                styleXML = "PostMatchScreen";
            }

            Load("Content\\Game\\GUI\\" + styleXML + ".xml");

            //Set up default move target for slide in/out animation

            foreach (GUIComponent component in m_components)
            {
                // This runs after Load, so each target is taken from the state the style file left
                // the component in.
                component.SetDefaultMoveTarget();
            }
        }
    }
}
