/*
 * Sends OpenGL work to the single thread recorded by Init. Calls made on that thread, or on any
 * thread after Shutdown, run at once. Calls from other threads are queued in s_actions or
 * s_toDelete, and Run, called on the GL thread, drains both queues. Deleting a resource subtracts
 * its MemoryUsage from TextureMemoryUsage.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Xna.Framework.Graphics
{
    public static class OpenGLThreadHelper
    {
        private static int s_glThreadId = 0;
        private static List<Action> s_actions = new List<Action>();
        private static List<Game.Windows.IOpenGLResource> s_toDelete = new List<Game.Windows.IOpenGLResource>();
        public static ulong TextureMemoryUsage;


        public static void Init()
        {
            s_glThreadId = Thread.CurrentThread.ManagedThreadId;
        }


        public static void Shutdown()
        {
            // With -1, IsOnGLThread returns true on every thread, so after shutdown all work runs
            // inline instead of waiting for a Run that may never come.
            s_glThreadId = -1;
        }


        public static bool IsOnGLThread()
        {
            return s_glThreadId == Thread.CurrentThread.ManagedThreadId || s_glThreadId == -1;
        }


        public static void Delete(Game.Windows.IOpenGLResource resource)
        {
            if (IsOnGLThread())
            {
                resource.Delete();
                TextureMemoryUsage -= resource.MemoryUsage;
                return;
            }

            // Locked because Run clears this list on the GL thread while other threads add to it.
            lock (s_toDelete)
            {
                s_toDelete.Add(resource);
            }
        }




        public static void ForceToGLThreadNonBlocking(Action action)
        {
            if (IsOnGLThread())
            {
                action();
                return;
            }
            lock (s_actions)
            {
                s_actions.Add(action);
            }
        }


        public static void ForceToGLThread(Action action)
        {
            if (IsOnGLThread())
            {
                action();
                return;
            }

            // The caller blocks until Run executes the wrapped action on the GL thread and sets
            // the event.
            var resetEvent = new ManualResetEventSlim();
            lock (s_actions)
            {
                s_actions.Add(() =>
                {
                    action();
                    resetEvent.Set();
                });
            }
            resetEvent.Wait();
        }


        public static void Run()
        {
            lock (s_actions)
            {
                // Actions run in the order they were queued, while the lock is held.
                foreach (var action in s_actions)
                {
                    action();
                }

                s_actions.Clear();
            }

            lock (s_toDelete)
            {
                foreach (var action in s_toDelete)
                {
                    action.Delete();
                    TextureMemoryUsage -= action.MemoryUsage;
                }

                s_toDelete.Clear();
            }
        }
    }
}
