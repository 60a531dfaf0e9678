/*
 * Records effect parameter values as named entries in call order and replays them onto an effect
 * in Apply, picking the setter from the stored value's type. Clear empties the list so one
 * instance can serve many batches.
 */
using System.Collections.Generic;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// Effect parameter values recorded with a draw batch and set on its effect when the render
    /// thread begins the batch. Values are copied at Add, so callers may reuse their arrays.
    /// </summary>
    public sealed class RenderParams
    {
        /// <summary>
        /// Float is read only for plain float entries, which leave Value null; every other overload
        /// stores into Value.
        /// </summary>
        private struct Entry
        {
            public string Name;
            public float Float;
            public object Value;
        }

        private readonly List<Entry> _entries = new List<Entry>();

        public void Clear()
        {
            _entries.Clear();
        }

        public void Add(string name, float value)
        {
            _entries.Add(new Entry { Name = name, Float = value });
        }

        public void Add(string name, float[] value)
        {
            // Clone copies the array, so the caller's later writes do not change what Apply sets.
            _entries.Add(new Entry { Name = name, Value = value.Clone() });
        }

        public void Add(string name, Vector2 value)
        {
            _entries.Add(new Entry { Name = name, Value = value });
        }

        public void Add(string name, Vector2[] value)
        {
            _entries.Add(new Entry { Name = name, Value = value.Clone() });
        }

        public void Add(string name, Vector4 value)
        {
            _entries.Add(new Entry { Name = name, Value = value });
        }

        public void Add(string name, Texture2D value)
        {
            _entries.Add(new Entry { Name = name, Value = value });
        }

        /// <summary>
        /// Sets every value on the effect; names the effect does not have are skipped.
        /// </summary>
        public void Apply(IPlatformEffect effect)
        {
            if (effect == null)
            {
                return;
            }
            // Entries apply in the order added, so a later Add with the same name wins.
            foreach (Entry entry in _entries)
            {
                // Textures go through the texture mapping instead of Parameters, and are set only
                // when the effect maps that name.
                if (entry.Value is Texture2D texture)
                {
                    if (effect.GetTextureMapping(entry.Name) != null)
                    {
                        effect.SetTextureUniform(entry.Name, texture);
                    }
                    continue;
                }
                IPlatformEffectParameter parameter;
                if (!effect.Parameters.TryGetValue(entry.Name, out parameter))
                {
                    continue;
                }
                switch (entry.Value)
                {
                    // A null Value marks a float entry.
                    case null: parameter.SetValue(entry.Float); break;
                    case float[] floats: parameter.SetValue(floats); break;
                    case Vector2 v2: parameter.SetValue(v2); break;
                    case Vector2[] v2s: parameter.SetValue(v2s); break;
                    case Vector4 v4: parameter.SetValue(v4); break;
                }
            }
        }
    }
}
