/*
 * Sends the local player's state over the network on a throttle and plays back other players'
 * reported positions as animations near the local player. Update runs the cycle: it updates the
 * paths component, snaps the local unit's position to Multiple and, while live paths are enabled,
 * sends the encoded state and advances playback. Incoming states enter through OnPlayerPosition,
 * which creates or extends a LivePath per sender id. That dictionary is shared by sending, where
 * its keys are the direct recipients, and by playback, drawing and the map start and reset
 * handlers, which cancel and clear it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FENRELIX.Code.Helpers;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;
using FENRELIX.Rendering;
using NLua;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Network;

namespace FENRELIX.Code.Players {
    public sealed class ConnectedDataManager {
        /// <summary>
        /// Minimum gap in game time between sends: DoNetworkUpdate returns early until
        /// TotalGameTime reaches _nextNetworkUpdateTime, so there is at most one send batch per 48
        /// ms.
        /// </summary>
        public const double MILLISECONDS_BETWEEN_NETWORK_UPDATES = 48.0;

        /// <summary>
        /// Both arguments are required. Fade starts at full (1 to 1 over 0), live paths are
        /// enabled, and the broadcast time is 0, so a broadcast is allowed as soon as elapsed world
        /// time is above 0.
        /// </summary>
        public ConnectedDataManager(RecursivePathsComponent pathsComponent, PCSaveDevice saveDevice) {
            if (pathsComponent == null) {
                throw new ArgumentNullException("pathsComponent");
            }
            if (saveDevice == null) {
                throw new ArgumentNullException("saveDevice");
            }

            _data = ConnectedPathsData.Default;
            _pathsComponent = pathsComponent;
            // Data returns _data, so _data must be assigned on the line above before this reads
            // PathFadeTime.
            _pathsComponent.FadeTime = TimeSpan.FromSeconds(Data.PathFadeTime);
            _mapName = "";
            _fadeTransition = new TransitionHelper(1.0f, 1.0f, 0.0f);
            LiveData = LivePlayerData.Default;
            _livePlayerPathsEnabled = true;
            _livePlayerPaths = new Dictionary<long, LivePath>();
            _nextBroadcastTime = 0.0f;
        }

        public void PreResolutionChange() {
            _pathsComponent.PreResolutionChange();
        }
        public void PostResolutionChange() {
            _pathsComponent.PostResolutionChange();
        }

        /// <summary>
        /// Polynomial string hash starting at 677: each character's code is added after multiplying
        /// by 101. For example, "A" gives 677*101+65 = 68442. An empty name gives 677, and in an
        /// unchecked context long names wrap around int.
        /// </summary>
        public static int ComputeMapId(string mapName) {
            int hash = 677;
            foreach (var c in mapName) {
                hash = hash * 101 + c;
            }
            return hash;
        }

        /// <summary>
        /// Kills every live path's animations before clearing the dictionary, because killing needs
        /// the LivePath objects. It also zeroes _nextBroadcastTime so the next eligible update may
        /// broadcast again.
        /// </summary>
        public void OnMapStart(string mapName, int width, int height) {
            if (mapName == null) {
                throw new ArgumentNullException("mapName");
            }
            if (width <= 0) {
                throw new ArgumentException("Cannot be less than or equal to 0.", "width");
            }
            if (height <= 0) {
                throw new ArgumentException("Cannot be less than or equal to 0.", "height");
            }
            this._mapName = mapName;
            this._mapId = ComputeMapId(mapName);

            // Kill animations:
            foreach (var livePath in _livePlayerPaths.Values) {
                livePath.KillAnims();
            }

            _livePlayerPaths.Clear();
            _nextBroadcastTime = 0.0f;
        }

        /// <summary>
        /// Zeroes the map id and cancels and releases each path's current and ending animations,
        /// doing the same work as KillAnims, then empties the dictionary. Unlike OnMapStart, it
        /// leaves _nextBroadcastTime unchanged.
        /// </summary>
        public void OnMapReset() {
            _mapId = 0;

            // Clear animations:
            foreach (var livePath in _livePlayerPaths.Values) {
                if (livePath.Anim != null) {
                    livePath.Anim.cancel();
                    AnimationManager.ReleaseCustom(livePath.Anim);
                    livePath.Anim = null;
                }
                foreach (var anim in livePath.EndingAnims) {
                    anim.cancel();
                    AnimationManager.ReleaseCustom(anim);
                }
                livePath.EndingAnims.Clear();
            }

            _livePlayerPaths.Clear();
        }

        /// <summary>
        /// Re-enables live paths and snaps the fade back to full. Tracked paths are kept.
        /// </summary>
        public void Reset() {
            _livePlayerPathsEnabled = true;
            _fadeTransition.reset(1.0f, 1.0f, 0.0f);
        }

        // Private:
        private void UpdatePlayerState(Player player, PlayerUnit playerUnit) {
            // Position:
            _playerState.Position = playerUnit.Location;

            // Time:
            _playerState.Time = (int) (World.ElapsedTime * 1000.0f);

            // Status:
            var playerAnimName = playerUnit.getAnimationName();
            // Position and time are set above; time is World.ElapsedTime in milliseconds,
            // truncated to int, which receivers use to order records. Firing takes priority while
            // the current frame is within FiringFrames of the last fire frame (fired at frame 100
            // with FiringFrames 5 counts through frame 105). After that come flourish, then
            // singing other than the exact stop animation, then the focus phase.
            if (playerUnit.LastWeaponFired != null &&
                playerUnit.LastWeaponFired.getLastFireFrame() + LiveData.FiringFrames >= World.getFrame()) {
                _playerState.Status = PlayerState.StatusType.Firing;
            }
            else if (playerAnimName.StartsWith("MuseFlourish")) {
                _playerState.Status = PlayerState.StatusType.Flourishing;
            }
            else if (playerAnimName.StartsWith("MuseSinging") && playerAnimName != "MuseSingingStop") {
                _playerState.Status = PlayerState.StatusType.Singing;
            }
            else {
                // Any phase not listed falls through to Normal.
                switch (player.FocusMode) {
                    case Player.FocusPhase.NONE:
                        _playerState.Status = PlayerState.StatusType.Normal;
                        break;
                    case Player.FocusPhase.PLANNING:
                        _playerState.Status = PlayerState.StatusType.Planning;
                        break;
                    case Player.FocusPhase.EXECUTING:
                        _playerState.Status = PlayerState.StatusType.Executing;
                        break;
                    case Player.FocusPhase.RECOVERING:
                        _playerState.Status = PlayerState.StatusType.Recovering;
                        break;
                    default:
                        _playerState.Status = PlayerState.StatusType.Normal;
                        break;
                }
            }
        }

        /// <summary>
        /// When App.SteamNetwork is null nothing is encoded or sent, but the throttle time still
        /// advances. Otherwise the state is encoded into _sendBuffer and sent straight to every
        /// tracked sender id. A send with id 0 is then added, limited by _nextBroadcastTime and
        /// MaxCount.
        /// </summary>
        public unsafe void DoNetworkUpdate(GameTime gameTime, Player player, PlayerUnit playerUnit) {
            if (gameTime.TotalGameTime < _nextNetworkUpdateTime) {
                return;
            }

            // The next time is measured from the current time, not from the previous target, so a
            // late frame does not cause a burst of catch-up sends.
            _nextNetworkUpdateTime = gameTime.TotalGameTime + TimeSpan.FromMilliseconds(MILLISECONDS_BETWEEN_NETWORK_UPDATES);
            float elapsed = World.ElapsedTime;

            var steamManager = App.SteamNetwork;
            if (steamManager != null) {
                UpdatePlayerState(player, playerUnit);
                // Encode returns the byte count to send. The buffer stays pinned for pData only
                // inside the fixed block.
                int size = _playerState.Encode(_sendBuffer);
                fixed (byte* pData = _sendBuffer) {
                    if (_livePlayerPaths.Count > 0) {
                        foreach (var id in _livePlayerPaths.Keys) {
                            steamManager.Send(pData, size, (ulong) id);
                        }
                    }

                    // The test is strictly greater: with elapsed 12.0 and _nextBroadcastTime 10.0
                    // it sends and schedules the next broadcast at 12.0 + RetryTimeout.
                    if ((elapsed - _nextBroadcastTime) > 0.0f) { // then retry...
                        // Once MaxCount paths are tracked, id-0 sends stop, but direct sends to
                        // known ids continue.
                        if (_livePlayerPaths.Count < LiveData.MaxCount) { // if there's room for more paths...
                            steamManager.Send(pData, size, 0);
                            _nextBroadcastTime = elapsed + LiveData.RetryTimeout;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each path it advances animations, marks old or silent paths for removal,
        /// interpolates between the first two records and picks an effect by distance and status.
        /// Removal waits until after the loop because the dictionary cannot change while it is
        /// enumerated, so marked paths still animate this pass.
        /// </summary>
        public void DoLivePathPlayback(GameTime gameTime, Vector2 myPos) {
            using (var toRemove = PooledList<long>.create()) {
                // Both thresholds are squared so they compare directly with DistanceSquared
                // without square roots.
                float maxDistance = LiveData.MaxDistance * LiveData.MaxDistance;
                float overlapDistance = LiveData.OverlapDistance * LiveData.OverlapDistance;

                foreach (var item in _livePlayerPaths) {
                    long id = item.Key;
                    LivePath livePath = item.Value;

                    // Update animation:
                    livePath.UpdateAnims(gameTime);

                    var elapsed = World.ElapsedTime;

                    // After duration elapsed:
                    if ((elapsed - (livePath.StartTime + LiveData.Duration)) >= 0.0f ||
                        (elapsed - (livePath.LastUpdateTime + LiveData.Timeout)) >= 0.0f) {
                        Debug.logMessage("Removing live path due to age");
                        toRemove.Add(id);
                    }

                    // Two records are needed to interpolate, so a new path waits here until its
                    // second distinct state arrives.
                    if (livePath.Record.Count < 2) {
                        Debug.logMessage("Insufficient records");
                        continue;
                    }
                    var start = livePath.Record[0];
                    var end = livePath.Record[1];

                    // This is positive because OnPlayerPosition only appends records with strictly
                    // later Time.
                    int deltaTime = end.Time - start.Time;

                    livePath.ElapsedTime += (int) gameTime.ElapsedGameTime.TotalMilliseconds;

                    // With records at 1000 and 1048 ms, deltaTime is 48. If ElapsedTime reaches
                    // 60, progress is 1.25, the front record is dropped and 12 ms carries into the
                    // next segment. At most one segment is consumed per call.
                    float elapseProgress = (float) livePath.ElapsedTime / (float) deltaTime;
                    if (elapseProgress >= 1.0f) {
                        livePath.Record.RemoveAt(0);
                        livePath.ElapsedTime -= deltaTime;
                    }

                    // start and end were captured before the removal, so an overshoot draws this
                    // pass at end, clamped by Math.Min.
                    var pos = Vector2.Lerp(start.Position, end.Position, Math.Min(elapseProgress, 1.0f));

                    // If we are too far from the target, skip...
                    var distSq = Vector2.DistanceSquared(pos, myPos);
                    // Beyond MaxDistance the current effect is retired, not killed, and the path
                    // is kept. Within OverlapDistance the overlap effect is used.
                    if (distSq > maxDistance) {
                        livePath.SetAnim(null, pos);
                    }
                    else if (distSq <= overlapDistance) {
                        // Overlap animation is set...
                        livePath.SetAnim(LiveData.OverlapFx, pos);
                    }
                    else {
                        // The stationary effect is the default; it switches to the moving one if
                        // the segment moves more than 0.01 units (0.0001 squared). The end
                        // record's status can override this: planning, executing and recovering
                        // count as moving effects, firing, flourishing and singing do not, and
                        // Normal keeps the earlier choice.
                        var animation = LiveData.StationaryFx;
                        bool isMovingFx = false;

                        if (Vector2.DistanceSquared(start.Position, end.Position) > 0.0001f) {
                            animation = LiveData.Fx;
                            isMovingFx = true;
                        }

                        switch (end.Status) {
                            case PlayerState.StatusType.Planning: {
                            animation = LiveData.PlanningFx;
                            isMovingFx = true;
                            break;
                            }

                            case PlayerState.StatusType.Executing: {
                            animation = LiveData.ExecutingFx;
                            isMovingFx = true;
                            break;
                            }

                            case PlayerState.StatusType.Recovering: {
                            animation = LiveData.RecoveringFx;
                            isMovingFx = true;
                            break;
                            }
                            
                            case PlayerState.StatusType.Firing: {
                            animation = LiveData.FireFx;
                            isMovingFx = false;
                            break;
                            }

                            case PlayerState.StatusType.Flourishing: {
                            animation = LiveData.FlourishFx;
                            isMovingFx = false;
                            break;
                            }
                            case PlayerState.StatusType.Singing: {
                            animation = LiveData.SingingFx;
                            isMovingFx = false;
                            break;
                            }
                        }

                        // Moving effects are restarted through forceReset, throttled by
                        // TimeBetweenMovingFx. Other effects are requested every pass, but SetAnim
                        // ignores a request for the name already playing.
                        if (!isMovingFx || gameTime.TotalGameTime >= livePath.NextMovingFxSpawnTime) {
                            livePath.NextMovingFxSpawnTime = gameTime.TotalGameTime +
                                                             TimeSpan.FromSeconds(Data.TimeBetweenMovingFx);
                            livePath.SetAnim(animation, pos, isMovingFx);
                        }
                    }
                }

                // Do removal:
                foreach (var id in toRemove) {
                    Debug.logMessage("Removing live path and anims");
                    // Indexing is safe because only ids taken from this dictionary were collected,
                    // and nothing removes them in between.
                    var livePath = _livePlayerPaths[id];
                    livePath.KillAnims();
                    _livePlayerPaths.Remove(id);
                }
            }
        }

        /// <summary>
        /// The paths component updates even with no player or unit.
        /// </summary>
        public void Update(GameTime gameTime) {
            ((GameComponent) _pathsComponent).Update(gameTime);

            var player = PlayerManager.getPlayer();
            if (player == null) {
                return;
            }

            var playerUnit = player.getUnit();
            if (playerUnit == null) {
                return;
            }

            var myPos = playerUnit.Location;
            // Snaps to a grid of Multiple: with 16, X = 37 gives round(2.3125)*16 = 32. The
            // snapped value is used only for playback; the sent state uses the raw location.
            myPos.X = (float) Math.Round(myPos.X/Multiple)*Multiple;
            myPos.Y = (float) Math.Round(myPos.Y/Multiple)*Multiple;

            // While disabled, nothing is sent or played back, and OnPlayerPosition ignores
            // incoming states.
            if (_livePlayerPathsEnabled) {
                DoNetworkUpdate(gameTime, player, playerUnit);
                DoLivePathPlayback(gameTime, myPos);
            }
        }

        /// <summary>
        /// The paths component is always drawn, scaled by the fade value, while live paths are
        /// drawn only while enabled.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, RenderTarget2D renderTarget) {
            _pathsComponent.Draw(gameTime, renderTarget, _fadeTransition.getCurrentValue());

            if (_livePlayerPathsEnabled) {
                foreach (var livePath in _livePlayerPaths.Values) {
                    livePath.Draw(spriteBatch);
                }
            }
        }

        /// <summary>
        /// Live paths stop at once, and only the paths component fades from 1 to 0. FadeInPlayback
        /// mirrors this.
        /// </summary>
        public void FadeOutPlayback(float duration) {
            _livePlayerPathsEnabled = false;
            _fadeTransition.reset(1.0f, 0.0f, duration);
        }

        public void FadeInPlayback(float duration) {
            _livePlayerPathsEnabled = true;
            _fadeTransition.reset(0.0f, 1.0f, duration);
        }

        public ConnectedPathsData Data {
            get { return _data; }
            // Assigning through this setter keeps the component's FadeTime in step with the new
            // data.
            set {
                _data = value;
                _pathsComponent.FadeTime = TimeSpan.FromSeconds(_data.PathFadeTime);
            }
        }

        public LivePlayerData LiveData { get; set; }

        /// <summary>
        /// Grid step used to round the local position in Update.
        /// </summary>
        public float Multiple = 1;

        /// <summary>
        /// Reloads both data sets by their current names through the setters, so FadeTime is
        /// refreshed too.
        /// </summary>
        public void HotLoad() {
            Data = GameDataManager.GetConnectedPathsData(Data.Name);
            LiveData = GameDataManager.GetLivePlayerData(LiveData.Name);
        }

        /// <summary>
        /// The distance check uses the first player unit's raw location, and states at or beyond
        /// MaxDistance are dropped. A new sender is added only below MaxCount and is seeded with
        /// this state.
        /// </summary>
        public void OnPlayerPosition(long id, PlayerState playerState) {
            if (!_livePlayerPathsEnabled)
                return;

            var playerUnit = PlayerManager.getFirstPlayerUnit();
            if (playerUnit == null) {
                return;
            }

            Vector2 ourPos = playerUnit.Location;
            // If we are too far from the source
            // drop it immediately:
            if (Vector2.DistanceSquared(ourPos, playerState.Position) >=
                LiveData.MaxDistance * LiveData.MaxDistance) {
                return;
            }

            var elapsed = World.ElapsedTime;

            LivePath path;
            if (!_livePlayerPaths.TryGetValue(id, out path)) {
                if (_livePlayerPaths.Count >= LiveData.MaxCount) {
                    return;
                }

                path = new LivePath() {
                    StartTime = elapsed,
                    ElapsedTime = 0,
                };
                
                path.Record.Add(playerState);

                _livePlayerPaths[id] = path;
            }

            // Refreshed before the duplicate check, so a repeated or older state still keeps the
            // path from timing out.
            path.LastUpdateTime = elapsed;
            
            var last = path.Record[path.Record.Count - 1];
            // Rejects states not newer than the last record. A freshly seeded path returns here,
            // so its first state is stored once.
            if (playerState.Time - last.Time <= 0)
                return;

            // Trimming happens before the append, so the list holds at most MaxRecords + 1
            // entries.
            while (path.Record.Count > LivePath.MaxRecords) {
                path.Record.RemoveAt(0);
            }

            path.Record.Add(playerState);
        }


        // PRIVATE SECTION:
        private TransitionHelper _fadeTransition;
        /// <summary>
        /// Read by Update, Draw and OnPlayerPosition, and set by Reset and the fade methods.
        /// </summary>
        private bool _livePlayerPathsEnabled;
        /// <summary>
        /// Keyed by the sender id passed to OnPlayerPosition, which DoNetworkUpdate also uses as a
        /// send destination.
        /// </summary>
        private Dictionary<long, LivePath> _livePlayerPaths;

        /// <summary>
        /// Buffered states and animations for one remote sender. Anim is the current effect, and
        /// EndingAnims hold retired effects that play until they report DEAD.
        /// </summary>
        private sealed class LivePath {
            public List<PlayerState> Record = new List<PlayerState>(MaxRecords);
            /// <summary>
            /// Milliseconds into the segment between Record[0] and Record[1].
            /// </summary>
            public int ElapsedTime = 0;
            public const int MaxRecords = 5;
            public Animation Anim;
            public List<Animation> EndingAnims = new List<Animation>();
            public float StartTime;
            public float LastUpdateTime;
            /// <summary>
            /// Starts at zero, so the first moving effect can spawn immediately.
            /// </summary>
            public TimeSpan NextMovingFxSpawnTime;

            /// <summary>
            /// Dead animations are released. Ending ones are removed by moving the last into slot i
            /// and dropping the tail, which changes their order.
            /// </summary>
            public void UpdateAnims(GameTime gameTime) {
                if (Anim != null) {
                    var result = Anim.Update((float) gameTime.ElapsedGameTime.TotalSeconds);
                    if (result == LifeStatus.DEAD) {
                        AnimationManager.ReleaseCustom(Anim);
                        Anim = null;
                    }
                }

                for (int i = 0; i < EndingAnims.Count; i++) {
                    var anim = EndingAnims[i];
                    var result = anim.Update((float) gameTime.ElapsedGameTime.TotalSeconds);
                    if (result == LifeStatus.DEAD) {
                        AnimationManager.ReleaseCustom(anim);
                        EndingAnims[i] = EndingAnims[EndingAnims.Count - 1];
                        EndingAnims.RemoveAt(EndingAnims.Count - 1);
                    }
                }
            }

            /// <summary>
            /// Cancels and releases everything, used on map start and when a path is removed.
            /// </summary>
            public void KillAnims() {
                if (Anim != null) {
                    Anim.cancel();
                    AnimationManager.ReleaseCustom(Anim);
                    Anim = null;
                }

                foreach (var endingAnim in EndingAnims) {
                    endingAnim.cancel();
                    AnimationManager.ReleaseCustom(endingAnim);
                }
                EndingAnims.Clear();
            }

            /// <summary>
            /// The same name without forceReset keeps the current effect. Otherwise the current
            /// effect stops looping and moves to EndingAnims to finish, and a null or empty name
            /// leaves no current effect.
            /// </summary>
            public void SetAnim(string name, Vector2 pos, bool forceReset = false) {
                if (Anim != null) {
                    if (!forceReset && Anim.getName() == name) {
                        return;
                    }
                    else {
                        Anim.stopLooping();
                        EndingAnims.Add(Anim);
                        Anim = null;
                    }
                }

                if (!string.IsNullOrEmpty(name)) {
                    this.Anim = AnimationManager.CreateCustom(name, pos, 0.0f, AnimationManager.World);
                }
            }

            /// <summary>
            /// Ending animations are drawn first and the current one after them.
            /// </summary>
            public void Draw(SpriteBatch spriteBatch) {
                foreach (var anim in EndingAnims) {
                    anim.Draw(spriteBatch);
                }

                if (Anim != null) {
                    Anim.Draw(spriteBatch);
                }
            }
        }

        private RecursivePathsComponent _pathsComponent;
        private string _mapName;
        /// <summary>
        /// Set by OnMapStart and zeroed by OnMapReset.
        /// </summary>
        private int _mapId;
        private ConnectedPathsData _data;

        private PlayerState _playerState = new PlayerState();
        /// <summary>
        /// Fixed 10-byte buffer that Encode writes into before each send.
        /// </summary>
        private byte[] _sendBuffer = new byte[10];

        /// <summary>
        /// Measured in World.ElapsedTime units, not GameTime.
        /// </summary>
        private float _nextBroadcastTime;
        /// <summary>
        /// Defaults to zero, so the first DoNetworkUpdate sends immediately.
        /// </summary>
        private TimeSpan _nextNetworkUpdateTime;
    }
}
