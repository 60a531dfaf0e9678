using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Base of the managers that own one kind of thing: the world updates each one, asks it for
    /// its things to draw (by draw group name) and resets it between maps. The statics hold what
    /// all managers share: the living things a lock-on may pick.
    /// </summary>
    public abstract class ThingManager
    {
        private static readonly List<LivingThing> s_autoLockable = new List<LivingThing>();

        /// <summary>
        /// Living things a player's lock-on or an AI's shield search may pick: every unit and every
        /// obstacle that can be hurt or has a shield to break.
        /// </summary>
        public static List<LivingThing> AutoLockable
        {
            get { return s_autoLockable; }
        }

        public static void AddAutoLockable(LivingThing thing)
        {
            if (!s_autoLockable.Contains(thing)) s_autoLockable.Add(thing);
        }

        public static void RemoveAutoLockable(LivingThing thing)
        {
            s_autoLockable.Remove(thing);
        }

        /// <summary>
        /// Reads the active things' state stored by old saves: a count, then per thing its id,
        /// location, angle and whether it is alive; things that were dead are destroyed.
        /// </summary>
        public static void ActiveThingLoad(ILoadData loadData)
        {
            int count = loadData.loadInt();
            for (int i = 0; i < count; i++)
            {
                int id = loadData.loadInt();
                Vector2 location = loadData.loadVector2();
                float angle = loadData.loadFloat();
                bool alive = loadData.loadBool();
                Thing thing = World.GetActiveThing(id);
                if (thing == null) continue;
                if (!alive)
                {
                    thing.Delete();
                    continue;
                }
                thing.SetLocation(location);
                thing.setAngle(angle);
            }
        }

        public abstract void Update(float elapsedSeconds);

        public abstract void Reset();

        public abstract void GatherThingsToDraw(Dictionary<string, List<IRenderComponent>> drawLists);
    }
}
