using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Valvanix.DataDef.AnimationDataDef;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Makes, finds and releases animations. Every live animation has a slot (its AnimHandle is
    /// the slot index and the slot's generation, so a handle to a released one finds nothing) and
    /// released ones are kept for reuse. A pool instance owns the animations it Creates and
    /// updates and draws them until they end (World is the game world's); CreateCustom makes one
    /// its caller updates, draws and hands back with ReleaseCustom. The World pool owns an
    /// EntityManager and its SystemsManager: each animation it Creates (and that one's children)
    /// gets an entity, which the systems run over at the start of the pool's Update.
    /// </summary>
    public sealed class AnimationManager
    {
        private static readonly object s_lock = new object();
        private static readonly List<Animation> s_slots = new List<Animation> { null };
        private static readonly List<int> s_generations = new List<int> { 0 };
        private static readonly Stack<int> s_freeSlots = new Stack<int>();
        private static readonly Dictionary<Type, Stack<Animation>> s_unused = new Dictionary<Type, Stack<Animation>>();

        private readonly List<Animation> m_active = new List<Animation>();
        private readonly EntityManager m_entities;
        private readonly SystemsManager m_systems;

        public static AnimationManager World { get; private set; } = NewWorld();

        public AnimationManager()
        {
        }

        private AnimationManager(EntityManager entities)
        {
            m_entities = entities;
            m_systems = new SystemsManager(entities);
        }

        /// <summary>
        /// A pool with its own entities and systems; the component types are registered first.
        /// </summary>
        private static AnimationManager NewWorld()
        {
            ComponentManager.Initialize();
            return new AnimationManager(new EntityManager());
        }

        /// <summary>
        /// Drops every animation and starts a new World pool with room for capacity animations.
        /// </summary>
        public static void Initialize(int capacity)
        {
            lock (s_lock)
            {
                s_slots.Clear();
                s_generations.Clear();
                s_freeSlots.Clear();
                s_unused.Clear();
                s_slots.Add(null);
                s_generations.Add(0);
                s_slots.Capacity = Math.Max(s_slots.Capacity, capacity + 1);
                World.m_entities?.Dispose();
                World = NewWorld();
            }
        }

        public static Animation Get(AnimHandle handle)
        {
            lock (s_lock)
            {
                if (handle.IsNull || handle.Index <= 0 || handle.Index >= s_slots.Count || s_generations[handle.Index] != handle.Generation)
                {
                    return null;
                }
                return s_slots[handle.Index];
            }
        }

        /// <summary>
        /// An animation its caller updates and draws; its effects are spawned into pool.
        /// </summary>
        public static Animation CreateCustom(string name, Vector2 location, float angle, AnimationManager pool)
        {
            return Make(name, pool, true, (anim, data) => anim.Init(data, location, angle), (anim, path) => anim.Init(path, location, Vector2.Zero));
        }

        public static void ReleaseCustom(Animation anim)
        {
            if (anim == null || anim.IsDisposed) return;
            anim.Release();
            lock (s_lock)
            {
                int index = anim.Handle.Index;
                if (index > 0 && index < s_slots.Count && s_slots[index] == anim)
                {
                    s_slots[index] = null;
                    s_generations[index]++;
                    s_freeSlots.Push(index);
                }
                Stack<Animation> unused;
                if (!s_unused.TryGetValue(anim.GetType(), out unused)) s_unused[anim.GetType()] = unused = new Stack<Animation>();
                unused.Push(anim);
            }
        }

        /// <summary>
        /// Releases an animation, taking it out of the World pool if it is there.
        /// </summary>
        public static void Release(Animation anim)
        {
            if (anim == null) return;
            World.m_active.Remove(anim);
            ReleaseCustom(anim);
        }

        public Animation Create(string name, Vector2 location, float angle = 0f)
        {
            return Add(Make(name, this, false, (anim, data) => anim.Init(data, location, angle), (anim, path) => anim.Init(path, location, Vector2.Zero)));
        }

        /// <summary>
        /// An animation that follows attachTo.
        /// </summary>
        public Animation Create(string name, Thing attachTo, float angle = 0f)
        {
            return Add(Make(name, this, false, (anim, data) => anim.Init(data, attachTo, angle), (anim, path) => anim.Init(path, attachTo, Vector2.Zero)));
        }

        /// <summary>
        /// An animation that follows attachTo, placed at location (kept as offset from it).
        /// </summary>
        public Animation Create(string name, Thing attachTo, Vector2 location, float angle)
        {
            Animation anim = Create(name, attachTo, angle);
            if (anim != null && attachTo != null) anim.SetAttachOffset(location - attachTo.getLocation());
            return anim;
        }

        /// <summary>
        /// Runs the systems over the pool's entities, updates every animation of the pool,
        /// releasing those that ended, then runs the post-update systems.
        /// </summary>
        public void Update(float elapsedSeconds)
        {
            m_systems?.RunSystems(elapsedSeconds);
            for (int i = 0; i < m_active.Count; i++)
            {
                Animation anim = m_active[i];
                if (anim.Update(elapsedSeconds) == LifeStatus.DEAD && m_active[i] == anim)
                {
                    m_active.RemoveAt(i--);
                    ReleaseCustom(anim);
                }
            }
            m_systems?.RunPostUpdateSystems();
        }

        /// <summary>
        /// Draws the pool's animations by layer and sort score.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            foreach (Animation anim in m_active) anim.UpdateSortScore();
            m_active.Sort((a, b) => a.CompareTo(b));
            for (int i = 0; i < m_active.Count; i++)
            {
                m_active[i].Draw(spriteBatch, i);
            }
        }

        private Animation Add(Animation anim)
        {
            if (anim != null) m_active.Add(anim);
            return anim;
        }

        /// <summary>
        /// A fresh or reused animation of the kind the data names, given a slot and started; null
        /// for no name. A name that is no animation data is a texture path when allowTexturePath
        /// (custom animations, e.g. a thing's graphic), else there is nothing to play.
        /// </summary>
        private static Animation Make(string name, AnimationManager pool, bool allowTexturePath, Action<Animation, AnimationData> init, Action<DatalessAnimation, string> initDataless)
        {
            if (string.IsNullOrEmpty(name)) return null;
            AnimationData data = GameDataManager.getAnimationData(name);
            if (data == null && !allowTexturePath) return null;
            if (data != null && data.Def.Type == AnimationType.Random && data.Def.Random != null && data.Def.Random.Count > 0)
            {
                string pick = data.Def.Random[RandomMath.RandomInt(data.Def.Random.Count)];
                return pick != name ? Make(pick, pool, allowTexturePath, init, initDataless) : null;
            }
            Type type = data == null || data.Def.Type == AnimationType.Dataless ? typeof(DatalessAnimation)
                : data.Def.Type == AnimationType.Constant || data.Def.Type == AnimationType.ConstantNoUpdate ? typeof(ConstantAnimation) : typeof(Animation);
            Animation anim;
            lock (s_lock)
            {
                Stack<Animation> unused;
                anim = s_unused.TryGetValue(type, out unused) && unused.Count > 0 ? unused.Pop() : (Animation)Activator.CreateInstance(type);
                int index = s_freeSlots.Count > 0 ? s_freeSlots.Pop() : s_slots.Count;
                if (index == s_slots.Count)
                {
                    s_slots.Add(null);
                    s_generations.Add(1);
                }
                s_slots[index] = anim;
                anim.Handle = new AnimHandle(index, s_generations[index]);
            }
            anim.m_pool = pool;
            if (anim is DatalessAnimation dataless)
            {
                initDataless(dataless, data != null ? data.FilePath : name);
            }
            else
            {
                init(anim, data);
                if (!allowTexturePath && pool.m_entities != null && anim.GetType() == typeof(Animation)) anim.CreateEntity(pool.m_entities);
            }
            return anim;
        }
    }
}
