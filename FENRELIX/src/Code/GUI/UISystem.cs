using System.Collections.Generic;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// A group of HUD components that the in-game UI updates, draws and hands input to as one,
    /// shown or hidden together. Its components take their layout from the in-game UI's layout
    /// file by their Name or by this system's property names.
    /// </summary>
    public class UISystem
    {
        protected List<GUIComponent> m_components = new List<GUIComponent>();
        protected bool m_visible = true;
        protected Vector2 m_location;

        public string Name
        {
            get { return GetType().Name; }
        }

        public IList<GUIComponent> Components
        {
            get { return m_components; }
        }

        public void addComponent(GUIComponent component)
        {
            if (component != null && !m_components.Contains(component)) m_components.Add(component);
        }

        /// <summary>
        /// The first component with that Name, or null.
        /// </summary>
        public GUIComponent findComponent(string name)
        {
            foreach (GUIComponent component in m_components)
            {
                if (component.Name == name) return component;
            }
            return null;
        }

        public void show()
        {
            m_visible = true;
        }

        public void hide()
        {
            m_visible = false;
        }

        /// <summary>
        /// Moves every component by the change of the system's location.
        /// </summary>
        public virtual void setLocation(Vector2 location)
        {
            Vector2 shift = location - m_location;
            m_location = location;
            foreach (GUIComponent component in m_components) component.shiftLocation(shift);
        }

        /// <summary>
        /// Ends every flash and transition.
        /// </summary>
        public virtual void reset()
        {
            foreach (GUIComponent component in m_components)
            {
                component.stopFlashing();
                component.CompleteTransitions();
            }
        }

        /// <summary>
        /// A click on one of the system's components activates it; true when one took it. A shown
        /// button that is disabled takes the click too, without doing anything.
        /// </summary>
        public virtual bool handleInput(InputHandler input)
        {
            if (!m_visible || !input.WasSelectClicked()) return false;
            for (int i = m_components.Count - 1; i >= 0; i--)
            {
                GUIComponent component = m_components[i];
                if (!component.getArea().Contains(input.GetCursorLocation())) continue;
                if (component.isSelectable())
                {
                    component.onClicked((PlayerIndex)(int)input.ControllerIndex);
                    return true;
                }
                if (component is GUIComponentButton && component.IsVisible && component.FadeTarget > 0f) return true;
            }
            return false;
        }

        public virtual void Update(GameTime gameTime)
        {
            Update((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        public virtual void Update(float elapsedSeconds)
        {
            foreach (GUIComponent component in m_components.ToArray()) component.Update(elapsedSeconds);
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            if (!m_visible) return;
            foreach (GUIComponent component in m_components)
            {
                if (!component.SkipNormalDraw) component.Draw(spriteBatch);
            }
        }
    }
}
