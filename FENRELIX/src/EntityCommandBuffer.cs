/*
 * Stores each command kind in its own list and records playback order in a separate list of packed
 * ints. Each int holds the kind in its top 8 bits and the index into that kind's list in its low
 * 24 bits. Queuing appends to a kind's list and to the order list under one lock. Playback holds
 * the same lock, so other threads cannot queue while commands run and the lists are cleared.
 */
using System;
using System.Diagnostics;
using FENRELIX.Code.Helpers;

namespace FENRELIX
{
    /// <summary>
    /// As you loop through your entities, you may find that you need to make changes to them: remove a component,
    /// set a component value, or run some custom action on the entity. Instead of doing that inside the loop, you may
    /// queue the operations on entities to be played back at a later time, for example, outside of the loop you're
    /// running.
    ///
    /// Commands are played back in the order they were queued when RunCommands is called. Commands whose entity is no
    /// longer alive are skipped. After playback the buffer is cleared, so it can be reused.
    /// </summary>
    [DebuggerDisplay("Count={_cmds.Count}")]
    public class EntityCommandBuffer
    {
        private Object _lock = new Object();
        /// <summary>
        /// Playback order; each entry points into one of the three typed lists below.
        /// </summary>
        private WorkList<int> _cmds = new WorkList<int>(64);
        private WorkList<RemoveCommand> _removeCmds = new WorkList<RemoveCommand>(64);
        private WorkList<SetValueCommand> _setCmds = new WorkList<SetValueCommand>(64);
        private WorkList<CustomCommand> _customCmds = new WorkList<CustomCommand>(64);

        private struct RemoveCommand
        {
            public Entity Entity;
            public ComponentType ComponentType;

            public void Run()
            {
                if (!EntityManager.IsAliveStatic(Entity))
                    return;
                
                var manager = EntityManager.GetManager(Entity);
                manager.RemoveComponent(Entity, ComponentType);
            }

            public override String ToString()
            {
                return $"{Entity} {ComponentType}";
            }
        }


        private struct SetValueCommand
        {
            public Entity Entity;
            public ComponentType ComponentType;
            /// <summary>
            /// Boxed value; its runtime type has to match ComponentType, or the cast in the
            /// registered setter throws.
            /// </summary>
            public IComponentValue Value;
            
            public void Run()
            {
                if (!EntityManager.IsAliveStatic(Entity))
                    return;
                
                // Routes through ComponentManager so that the setter registered for this type
                // unboxes the value.
                ComponentManager.SetData(Entity, ComponentType, Value);
            }

            public override String ToString()
            {
                return $"{Entity} {ComponentType}: {Value}";
            }
        }


        private enum CommandType
        {
            Remove = 0,
            SetValue = 1,
            Custom = 2,
        }


        private struct CustomCommand
        {
            public Entity Entity;
            public Action<Entity> Run;
        }


        /// <summary>
        /// Indexes 0 to 16,777,215 fit in the low 24 bits, and kinds 0 to 255 fit in the top 8.
        /// </summary>
        const int IndexShift = 0;
        const int IndexBits = 24;

        const int TypeShift = 24;
        const int TypeBits = 8;

        const int IndexMask = (1 << IndexBits) - 1;
        const int TypeMask = (1 << TypeBits) - 1;


        private void AddCommand(CommandType type, int index)
        {
            // Example: SetValue (1) at index 5 packs to (1 << 24) | 5 = 16777221.
            int bits =
                ((index & IndexMask) << IndexShift)
                | ((((int)type) & TypeMask) << TypeShift);

            // Callers already hold this lock; Monitor locks are re-entrant on the same thread, so
            // taking it again here does not block.
            lock (_lock)
            {
                _cmds.Add(bits);
            }
        }

        public void RunCommands()
        {
            lock (_lock)
            {
                // Count is re-read on each pass, so a command queued during playback on the same
                // thread also runs before the lists are cleared.
                for (int i = 0; i < _cmds.Count; ++i)
                {
                    var bits = _cmds[i];
                    // Unpacks the int, so 16777221 gives index 5 and kind SetValue.
                    var index = (bits >> IndexShift) & IndexMask;
                    var ctype = (CommandType)((bits >> TypeShift) & TypeMask);
                    switch (ctype)
                    {
                        case CommandType.Remove:
                            _removeCmds[index].Run();
                            break;
                        case CommandType.SetValue:
                            _setCmds[index].Run();
                            break;
                        case CommandType.Custom:
                            // Unlike removes and sets, custom actions run without an aliveness
                            // check.
                            _customCmds[index].Run(_customCmds[index].Entity);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // Cleared only after the loop, because the packed indexes refer into these lists
                // throughout playback.
                _cmds.Clear();
                _removeCmds.Clear();
                _setCmds.Clear();
                _customCmds.Clear();
            }
        }

        public void RunCustom(Entity e, Action<Entity> cmd)
        {
            CustomCommand command = new CustomCommand() { Entity = e, Run = cmd};
            lock (_lock)
            {
                // Reading the count and appending under the lock keeps the packed index equal to
                // the slot just filled.
                int i = _customCmds.Count;
                _customCmds.Add(command);
                AddCommand(CommandType.Custom, i);
            }
        }

        public void RemoveComponent(Entity e, ComponentType t)
        {
            RemoveCommand command = new RemoveCommand() { Entity = e, ComponentType = t };
            lock (_lock)
            {
                int i = _removeCmds.Count;
                _removeCmds.Add(command);
                AddCommand(CommandType.Remove, i);
            }
        }

        public void SetValue<T>(Entity e, T value) where T : struct, IComponentValue
        {
            // Resolves the component type from T; the struct is boxed when it is stored as
            // IComponentValue.
            SetValue(e, ComponentType.FromType<T>(), value);
        }

        public void SetValue(Entity e, ComponentType t, IComponentValue v)
        {
            SetValueCommand command = new SetValueCommand() { Entity = e, ComponentType = t, Value = v};
            lock (_lock)
            {
                int i = _setCmds.Count;
                _setCmds.Add(command);
                AddCommand(CommandType.SetValue, i);
            }
        }

    }
}
