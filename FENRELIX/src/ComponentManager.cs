/*
 * Keeps, for each component type index, a factory for that type's storage and a setter that writes
 * a boxed value, so code holding only a ComponentType can create storage or set data. Initialize
 * registers the known components, and a registration is appended only when the type's index equals
 * the current list length, which keeps both lists aligned with TypeIndex. MakeComponent and
 * SetData then call the entry at that index.
 */
using System;
using System.Collections.Generic;

namespace FENRELIX
{
    public static class ComponentManager
    {
        public delegate IComponentData ComponentConstructor();

        /// <summary>
        /// Entry i builds storage for the component whose TypeIndex is i; s_addDataMethods follows
        /// the same indexing.
        /// </summary>
        private static List<ComponentConstructor> s_constructors = new List<ComponentConstructor>();

        public delegate void SetDataMethod(Entity e, ComponentType t, IComponentValue v);

        private static List<SetDataMethod> s_addDataMethods = new List<SetDataMethod>();

        private static ComponentData<T> Make<T>() where T : struct, IComponentValue
        {
            return new ComponentData<T> { ComponentType = ComponentType.FromType<T>() };
        }

        private static ComponentData<T> MakeDisposable<T>() where T : struct, IComponentValue, IDisposable
        {
            return new DisposableComponentData<T> { ComponentType = ComponentType.FromType<T>() };
        }

        /// <summary>
        /// Casts the boxed value back to T, which throws InvalidCastException if it holds another
        /// type, then hands it to the entity's own manager.
        /// </summary>
        private static void SetData<T>(Entity e, ComponentType t, IComponentValue v) where T : struct, IComponentValue
        {
            var manager = EntityManager.GetManager(e);
            manager.SetComponentData(e, t, (T)v);
        }

        public static void Initialize()
        {
            // Each call adds an entry only if its type's index is the next free slot, so a type
            // whose index is out of step with this order is skipped.
            RegisterComponent<AnimHandle>();
            RegisterComponent<Duration>();
            RegisterComponent<TimeRemaining>();
            RegisterComponent<Rotation>();
            RegisterComponent<RotationSpeed>();
            RegisterComponent<TimeModifierFraction>();
            RegisterComponent<ModifiedTime>();
            RegisterComponent<AttachedToTimeMultiplier>();
            RegisterComponent<PlaySpeedMultiplier>();
            RegisterComponent<FlasherComponent>();
            RegisterComponent<ShakeOffset>();
            RegisterComponent<WobbleOffsetZ>();
            RegisterComponent<Speed>();
            RegisterComponent<Acceleration>();
            RegisterComponent<Gravity>();
            RegisterComponent<UpwardVelocity>();
            RegisterComponent<AnimFraction>();
            RegisterComponent<AnimFrame>();
            RegisterComponent<VfxTimeSpawner>();
            RegisterComponent<VfxDistanceSpawner>();
            RegisterComponent<ZLocation>();
            RegisterComponent<RotateWithGravity>();
            RegisterComponent<TimeFreeze>();
            RegisterComponent<CameraDistancePerFrame>();
            RegisterComponent<DistancePerFrame>();
            RegisterComponent<DataPlaySpeed>();
            RegisterComponent<PlayBackwards>();
            RegisterComponent<HeadingChange>();
            RegisterComponent<ShiftFraction>();
            RegisterComponent<SkipUpdate>();
            RegisterComponent<SlideFrame>();

            // Immunities gets storage that disposes a value when it is removed.
            RegisterDisposableComponent<Immunities>();
        }


        public static void RegisterComponent<T>() where T : struct, IComponentValue
        {
            // Example: with three entries registered, only a type whose index is 3 is added; an
            // index of 2 (already present) or 5 is ignored without error.
            if (ComponentType.FromType<T>().TypeIndex == s_constructors.Count)
            {
                s_constructors.Add(Make<T>);
                s_addDataMethods.Add(SetData<T>);
            }
        }

        public static void RegisterDisposableComponent<T>() where T : struct, IComponentValue, IDisposable
        {
            if (ComponentType.FromType<T>().TypeIndex == s_constructors.Count)
            {
                s_constructors.Add(MakeDisposable<T>);
                s_addDataMethods.Add(SetData<T>);
            }
        }

        /// <summary>
        /// An index that was never registered makes the list indexer throw
        /// ArgumentOutOfRangeException; SetData behaves the same way.
        /// </summary>
        public static IComponentData MakeComponent(ComponentType componentType)
        {
            return s_constructors[componentType.TypeIndex]();
        }

        public static void SetData(Entity e, ComponentType t, IComponentValue v)
        {
            s_addDataMethods[t.TypeIndex](e, t, v);
        }
    }
}
