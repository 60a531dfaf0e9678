/*
 * Runs every per-frame entity system in a fixed order of stages and manages the work handles that
 * separate those stages. The constructor builds each system against one EntityManager and groups
 * the systems into arrays by stage. RunSystems walks those stages and waits on all scheduled
 * handles between them, so a later stage sees the finished writes of an earlier one. Deferred
 * entity commands are applied before Animation objects are refreshed from components, and
 * RunPostUpdateSystems copies selected Animation state back into components. Schedule and
 * RunSmallBatches form a shared static path that runs work inline, hands it to a worker thread or
 * defers it to a small-batch list.
 */
using System.Runtime.CompilerServices;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;

namespace FENRELIX 
{
    public class SystemsManager
    {
        /// <summary>
        /// Passed as the work count to the parallel systems built in the constructor.
        /// </summary>
        public const int DefaultWorkCount = 64;
        public const int DefaultBatchSize = 128;
        /// <summary>
        /// Thresholds for Schedule: a count below MinBatchSize runs inline, and only a count above
        /// SmallBatchSize may go to a worker thread.
        /// </summary>
        public const int MinBatchSize = 4;
        public const int SmallBatchSize = 16;

        public SystemsManager(EntityManager manager)
        {
            // These two are kept outside the stage arrays because RunSystems calls them first,
            // with no work handles, and TimeModifierSystem must come before TimeRemainingSystem
            // because the latter reads the ModifiedTime values the former writes.
            _timeModifierSystem = new TimeModifierSystem(manager);
            _timeRemainingSystem = new TimeRemainingSystem(manager);
            // Also held in its own field, besides its place in the independent array, so
            // RunSystems can set its camera locations each frame before the stage runs.
            _cameraUpdateSystem = new CameraDistanceUpdateSystem(manager, DefaultWorkCount);

            _independentSystems = new ISystem[]
            {
                new RotationSystem(manager, DefaultWorkCount),
                new AccelerationSystem(manager, DefaultWorkCount),
                new FlasherSystem(manager),
                new ShakeOffsetSystem(manager),
                new WobbleOffsetZSystem(manager),
                new GravitySystem(manager, DefaultWorkCount),
                new AnimationFractionFromDurationSystem(manager, DefaultWorkCount),
                new AnimationFractionFromFrameSystem(manager, DefaultWorkCount),
                new AnimationFractionFromSlideSystem(manager, DefaultWorkCount),
                _cameraUpdateSystem,
                new DistanceUpdateSystem(manager, DefaultWorkCount),
                new HeadingChangeSystem(manager, DefaultWorkCount),
                new ShiftFractionSystem(manager, DefaultWorkCount),
                new ImmunitiesSystem(manager, DefaultWorkCount),
            };

            // These run only after every handle from the independent stage has been waited on, so
            // they see that stage's finished results.
            _dependentSystems = new ISystem[]
            {
                new UpwardVelocitySystem(manager, DefaultWorkCount),
                new PlaySpeedUpdateSystem(manager, DefaultWorkCount),
                new CustomUpdateSystem(manager, DefaultWorkCount),
                new TranslationSystem(manager, DefaultWorkCount)
            };
            // Runs in a stage of its own, after the dependent systems have finished.
            _rotateWithGravitySystem = new RotateWithGravitySystem(manager);

            _mainThreadSystems = new ISystem[]
            {
                new VfxTimeSpawnerSystem(manager),
                new VfxDistanceSpawnerSystem(manager)
            };

            // These copy component values into each matching Animation object, after the command
            // buffer is applied so that values set through it are included.
            _cacheValueSystems = new IWork[]
            {
                new CacheValueSystem<TimeRemaining>(manager, (Animation anim, ref TimeRemaining tm) => anim.TimeRemaining = tm.Value),
                new CacheValueSystem<AnimFraction>(manager, (Animation anim, ref AnimFraction frac) => anim.Fraction = frac.Value),
                new CacheValueSystem<ZLocation>(manager, (Animation anim, ref ZLocation zLocation) => anim.BaseZLocation = zLocation.Value),
                new CacheValueSystem<AnimFrame>(manager, (Animation anim, ref AnimFrame animFrame) => anim.FractionalFrame = animFrame.FractionalFrame),
            };

            // These copy the other way, from Animation fields into components, during
            // RunPostUpdateSystems.
            _reverseCacheValueSystems = new IWork[]
            {
                new CacheValueSystem<PlayBackwards>(manager, (Animation anim, ref PlayBackwards playBackwards) => playBackwards.Value = anim.PlayBackwards),
                new CacheValueSystem<SlideFrame>(manager, (Animation anim, ref SlideFrame slideFrame) => slideFrame.Current = anim.Frame),
            };

            _manager = manager;
        }
        
        /// <summary>
        /// Static, so every instance and caller shares one deferred list, and its entries run only
        /// when RunSmallBatches is called.
        /// </summary>
        static WorkList<IWork> SmallBatches = new WorkList<IWork>(SmallBatchSize);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Schedule(IWork work, int count, WorkList<WorkHandle> workHandles)
        {
            // Example: a count of 2 runs inline now, a count of 10 skips the worker path and is
            // deferred, and a count of 100 goes to a worker if TryAddWorkerCmd accepts it and is
            // otherwise deferred too.
            if (count < MinBatchSize) 
            {
                work.Run();
                return;
            }
            WorkHandle workHandle;
            if (count > SmallBatchSize && WorkerManager.TryAddWorkerCmd(work, out workHandle)) 
            {
                workHandles.Add(workHandle);
            }
            else 
            {
                SmallBatches.Add(work);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void RunSmallBatches() 
        {
            for(int i = 0; i < SmallBatches.Count; i++) 
            {
                SmallBatches[i].Run();
            }
            // Resetting Count empties the list, so the same work is not run again on the next
            // call.
            SmallBatches.Count = 0;
        }

        WorkList<WorkHandle> _workHandles = new WorkList<WorkHandle>();

        public void RunSystems(float elapsedSeconds)
        {
            // The old location is saved before the new one is read, so the camera system holds
            // both last frame's and this frame's position.
            _cameraUpdateSystem.PrevCameraLocation = _cameraUpdateSystem.CameraLocation;
            _cameraUpdateSystem.CameraLocation = Camera.getLocation();

            using (Profile.Zone("_timeModifierSystem"))
            {
                _timeModifierSystem.RunJobs(elapsedSeconds);
            }

            using (Profile.Zone("_timeRemainingSystem"))
            {
                _timeRemainingSystem.RunJobs(elapsedSeconds);
            }

            foreach (var system in _independentSystems)
            {
                using (Profile.Zone(system.Name))
                {
                    system.RunJobs(elapsedSeconds, _workHandles);
                }
            }

            // Waits on every handle from the independent stage, with this thread helping with
            // queued work, then clears the list so the next stage waits only on its own handles.
            WorkerManager.TryToHelpWhileWaiting(_workHandles.Items, _workHandles.Count);
            _workHandles.Clear();

            foreach (var system in _dependentSystems)
            {
                using (Profile.Zone(system.Name))
                {
                    system.RunJobs(elapsedSeconds, _workHandles);
                }
            }

            WorkerManager.TryToHelpWhileWaiting(_workHandles.Items, _workHandles.Count);
            _workHandles.Clear();

            using (Profile.Zone(_rotateWithGravitySystem.Name))
            {
                _rotateWithGravitySystem.RunJobs(elapsedSeconds, _workHandles);
            }

            WorkerManager.TryToHelpWhileWaiting(_workHandles.Items, _workHandles.Count);
            _workHandles.Clear();

            foreach (var system in _mainThreadSystems)
            {
                using (Profile.Zone(system.Name))
                {
                    system.RunJobs(elapsedSeconds, _workHandles);
                }
            }

            // Applies commands recorded by the systems above, such as the ZLocation writes made
            // for attached animations, before the cache systems read components.
            _manager.CmdBuffer.RunCommands();

            for (int i = 0; i < _cacheValueSystems.Length; i++)
            {
                var system = _cacheValueSystems[i];
                // Each cache system goes straight to a worker through AddWorkerCmd, not through
                // Schedule, so it never runs inline or lands in the small-batch list.
                _workHandles.Add(WorkerManager.AddWorkerCmd(system));
            }

            WorkerManager.TryToHelpWhileWaiting(_workHandles.Items, _workHandles.Count);
            _workHandles.Clear();
        }

        public void RunPostUpdateSystems()
        {
            for (int i = 0; i < _reverseCacheValueSystems.Length; i++)
            {
                var system = _reverseCacheValueSystems[i];
                _workHandles.Add(WorkerManager.AddWorkerCmd(system));
            }

            WorkerManager.TryToHelpWhileWaiting(_workHandles.Items, _workHandles.Count);
            _workHandles.Clear();

            _manager.CmdBuffer.RunCommands();
        }

        private EntityManager _manager;

        private TimeModifierSystem _timeModifierSystem;
        private TimeRemainingSystem _timeRemainingSystem;
        private CameraDistanceUpdateSystem _cameraUpdateSystem;

        private ISystem[] _independentSystems; // flasher, shake, ...
        private ISystem[] _dependentSystems; // translation
        private RotateWithGravitySystem _rotateWithGravitySystem;
        private ISystem[] _mainThreadSystems; // vfx time spawner
        private IWork[] _cacheValueSystems;
        private IWork[] _reverseCacheValueSystems;
    }
}
