/*
 * Keeps every live damage field in one static list. Create looks up the data, builds the field,
 * files it in the grid and registers it with the world. Update ticks each field and removes the
 * dead ones from the list and the grid before disposing them. Reset does the same for all fields.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Owns the live damage fields: creates them from data, files them in the grid, updates them
    /// and removes them when their time is up.
    /// </summary>
    public class DamageFieldManager : ThingManager
    {
        private static readonly List<DamageField> s_fields = new List<DamageField>();
        /// <summary>
        /// A reused snapshot of s_fields, so Remove can change s_fields while the loop runs.
        /// </summary>
        private static readonly List<DamageField> s_updating = new List<DamageField>();

        public static void init()
        {
            s_fields.Clear();
        }

        public static DamageField Create(string name, Vector2 location, Unit source)
        {
            DamageFieldData data = GameDataManager.Get(GameDataType.DamageField, name) as DamageFieldData;
            // An unknown name, or data of another type, gives null and files nothing.
            if (data == null) return null;
            DamageField field = new DamageField(data, location, source);
            s_fields.Add(field);
            GridManager.AddDamageField(field);
            World.RegisterThing(field);
            return field;
        }

        public override void Update(float elapsedSeconds)
        {
            s_updating.Clear();
            s_updating.AddRange(s_fields);
            foreach (DamageField field in s_updating)
            {
                // Remove takes the field out of the grid before Dispose, because RemoveDamageField
                // reads the field's GridSquares.
                if (field.Update(elapsedSeconds) == LifeStatus.DEAD) Remove(field);
            }
            s_updating.Clear();
        }

        private static void Remove(DamageField field)
        {
            s_fields.Remove(field);
            GridManager.RemoveDamageField(field);
            field.Dispose();
        }

        public override void GatherThingsToDraw(Dictionary<string, List<IRenderComponent>> drawLists)
        {
            foreach (DamageField field in s_fields) World.AddToDrawList(field, drawLists);
        }

        public override void Reset()
        {
            // ToArray copies the list because Remove edits s_fields while it is being walked.
            foreach (DamageField field in s_fields.ToArray()) Remove(field);
        }
    }
}
