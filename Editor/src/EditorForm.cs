/*
 * A Windows Forms base class whose virtual hooks receive map lifecycle, selection and window-state
 * notifications, and most of them do nothing by default. The multi-item selection and deselection
 * hooks forward only the first item to the single-item hooks. A subclass that overrides only the
 * single-item hooks therefore still reacts to group changes.
 */
namespace Editor
{
    using System.Collections.Generic;
    using System.Windows.Forms;
    using FENRELIX.Code.DataStructures;

    public class EditorForm : Form
    {

        /// <summary>
        /// Returns null unless a subclass overrides it.
        /// </summary>
        public virtual string getName()
        {
            return null;
        }

        public virtual void onNewMap(List<MapEditorData> mapDatas, MapData worldData)
        {

        }
        public virtual void onMapOpened(List<MapEditorData> mapDatas, MapData worldData)
        {

        }
        public virtual void onMapSaved(List<MapEditorData> mapDatas, MapData worldData)
        {

        }
        public virtual void OnMapRemoved(MapEditorData removed, List<MapEditorData> mapDatas, MapData worldData)
        {

        }
        public virtual void onThingSelected(MapThing mapThing)
        {

        }
        public virtual void onThingsSelected(List<MapThing> mapThings)
        {
            // An empty list does nothing, and items after the first are ignored unless overridden.
            if (mapThings.Count > 0)
            {
                onThingSelected(mapThings[0]);
            }
        }
        public virtual void onThingDeselected(MapThing mapThing)
        {
        }
        public virtual void onThingsDeselected(List<MapThing> mapThings)
        {
            // Works the same way as onThingsSelected.
            if (mapThings.Count > 0)
            {
                onThingDeselected(mapThings[0]);
            }
        }
        public virtual void onSelectionCleared()
        {

        }
        public virtual void update()
        {

        }

        public virtual void onEditorMinimized()
        {
            this.WindowState = FormWindowState.Minimized;
        }

        public virtual void onEditorMaximized()
        {
        }

        public virtual void onEditorRestored()
        {
            // A maximized form stays maximized, and any other state becomes Normal.
            if (this.WindowState != FormWindowState.Maximized)
            {
                this.WindowState = FormWindowState.Normal;
            }
        }
    }
}
