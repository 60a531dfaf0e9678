using System.Collections.Generic;
using FENRELIX.Code.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// A row of item components from the location, itemSpacing apart (the layout's Spacing when
    /// zero), of which one is selected. With CanScroll and a number of visible items, only that
    /// many show and the row slides so the selection stays in view; items out of view are hidden.
    /// The owner screen, when given, gets the selection through its selectComponent.
    /// </summary>
    public class GUIComponentHorizontalScrollPane : GUIComponent
    {
        private readonly List<GUIComponent> m_items = new List<GUIComponent>();
        private readonly MenuScreen m_owner;
        private readonly int m_itemSpacing;
        private readonly int m_visibleItems;
        private Rectangle m_viewArea;
        private int m_selected = -1;
        private int m_firstVisible;

        public bool CanScroll { get; set; }

        public GUIComponentHorizontalScrollPane(Vector2 location, Rectangle viewArea, MenuScreen owner)
            : this(location, 0, 0, viewArea, owner)
        {
        }

        public GUIComponentHorizontalScrollPane(Vector2 location, int itemSpacing, int visibleItems, Rectangle viewArea, MenuScreen owner)
            : base(location)
        {
            m_itemSpacing = itemSpacing;
            m_visibleItems = visibleItems;
            m_viewArea = viewArea;
            m_owner = owner;
            CanScroll = true;
        }

        private float Spacing
        {
            get { return m_itemSpacing != 0 ? m_itemSpacing : Data.Spacing; }
        }

        public override void ApplyData()
        {
            base.ApplyData();
            if (Data.Width > 0f && Data.Height > 0f) m_viewArea = getArea();
            Layout();
        }

        public void addItem(GUIComponent item)
        {
            m_items.Add(item);
            if (m_selected < 0 && item.isSelectable()) m_selected = m_items.Count - 1;
            Layout();
        }

        public List<GUIComponent> getItems()
        {
            return m_items;
        }

        public GUIComponent getSelected()
        {
            return m_selected >= 0 && m_selected < m_items.Count ? m_items[m_selected] : null;
        }

        /// <summary>
        /// Selects the last item without telling it or the owner.
        /// </summary>
        public void SilentSelectLast()
        {
            m_selected = m_items.Count - 1;
            ScrollToSelection();
        }

        /// <summary>
        /// Moves the selection by step items (negative: left), telling the items and the owner.
        /// </summary>
        public bool MoveSelection(int step)
        {
            int next = m_selected + step;
            if (next < 0 || next >= m_items.Count) return false;
            Select(next);
            return true;
        }

        private void Select(int index)
        {
            if (index == m_selected) return;
            GUIComponent previous = getSelected();
            if (previous != null) previous.onUnselected();
            m_selected = index;
            GUIComponent item = getSelected();
            if (item != null)
            {
                item.onSelected(previous);
                if (m_owner != null) m_owner.SelectFromPane(item);
            }
            ScrollToSelection();
        }

        private void ScrollToSelection()
        {
            if (!CanScroll || m_visibleItems <= 0 || m_selected < 0) return;
            if (m_selected < m_firstVisible) m_firstVisible = m_selected;
            else if (m_selected >= m_firstVisible + m_visibleItems) m_firstVisible = m_selected - m_visibleItems + 1;
            Layout();
        }

        private void Layout()
        {
            for (int i = 0; i < m_items.Count; i++)
            {
                GUIComponent item = m_items[i];
                item.InitMoveTarget(m_location + new Vector2((i - m_firstVisible) * Spacing, 0f));
                bool inView = m_visibleItems <= 0 || !CanScroll || (i >= m_firstVisible && i < m_firstVisible + m_visibleItems);
                if (inView) item.show();
                else item.hide();
            }
        }

        public override void setLocation(Vector2 location)
        {
            Vector2 shift = location - m_location;
            base.setLocation(location);
            foreach (GUIComponent item in m_items) item.shiftLocation(shift);
        }

        /// <summary>
        /// Marks the item under the cursor as moused over (the others not) and selects it;
        /// returns it, or null.
        /// </summary>
        public GUIComponent UpdateMouseOver(Vector2 cursorLocation)
        {
            GUIComponent over = null;
            for (int i = 0; i < m_items.Count; i++)
            {
                GUIComponent item = m_items[i];
                bool isOver = item.IsVisible && item.getArea().Contains(cursorLocation) &&
                              (m_viewArea == Rectangle.Empty || m_viewArea.Contains(cursorLocation));
                if (isOver && !item.HasMouseOver) item.OnMouseOver();
                else if (!isOver && item.HasMouseOver) item.OnMouseOff();
                if (isOver)
                {
                    over = item;
                    if (item.isSelectable()) Select(i);
                }
            }
            return over;
        }

        /// <summary>
        /// Clicks the item under the cursor.
        /// </summary>
        public void OnClicked(Vector2 cursorLocation)
        {
            foreach (GUIComponent item in m_items)
            {
                if (item.IsVisible && item.getArea().Contains(cursorLocation))
                {
                    item.onClicked(PlayerIndex.One);
                    return;
                }
            }
        }

        public override void Update(float elapsedSeconds)
        {
            base.Update(elapsedSeconds);
            foreach (GUIComponent item in m_items) item.Update(elapsedSeconds);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!m_isVisible) return;
            foreach (GUIComponent item in m_items) item.Draw(spriteBatch);
        }
    }
}
