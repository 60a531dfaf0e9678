/*
 * Runs per-frame update logic over each entity that carries one to four chosen component types. It
 * splits each matching chunk into slices of at most 128 entities and gives each slice to a
 * preallocated work object that calls the derived class's Execute. RunJobs makes up to three
 * passes: chunks without ModifiedTime draw on the _work pool, and chunks with ModifiedTime draw on
 * the _workModified pool. Only after InitIsWorkDone has run, chunks without ModifiedTime are
 * visited again by IsWorkDone objects that call IsDone. Pool counters restart at zero on each
 * call, so the same work objects serve every frame.
 */
using FENRELIX.Code.Helpers;
using System;

namespace FENRELIX {
	/// <summary>
	/// Single-component form. Its IsDone returns a bool that defaults to false, where the wider
	/// forms return IsDoneResult.None.
	/// </summary>
	public abstract class TimeDependentSystem<T>: ISystem where T : struct, IComponentValue {
		/// <summary>
		/// Holds one preallocated work object per 128-entity slice of a chunk without ModifiedTime.
		/// RunJobs takes them in order, so the total slice count across all matching chunks in one
		/// call must not exceed the array length, or indexing throws IndexOutOfRangeException.
		/// </summary>
		protected TimeDependentWork<T>[] _work;
		/// <summary>
		/// Plays the same role as _work for chunks that carry ModifiedTime. Its slices are counted
		/// separately, so each pool bounds only its own pass.
		/// </summary>
		protected ModifiedTimeDependentWork<T>[] _workModified;
		/// <summary>
		/// Stays null until InitIsWorkDone runs. RunJobs checks for null to decide whether to make
		/// the third, IsDone pass.
		/// </summary>
		protected IsWorkDone<T>[] _isWorkDone;

		/// <summary>
		/// Every work object holds a delegate bound to this method, so the override on this
		/// instance is what each slice ends up calling.
		/// </summary>
		public abstract void Execute(ref T component, float elapsedSeconds);
		public EntityManager Manager { get; }
		public string Name { get; }

		/// <summary>
		/// Sizes the IsDone pool to _work.Length, so it must run after the constructor has filled
		/// _work, for example from a derived constructor. It copies Manager and Name, which the
		/// constructor has already set. Calling it is what turns on the third pass.
		/// </summary>
		protected void InitIsWorkDone() {
			_isWorkDone = new IsWorkDone<T>[_work.Length];
			for (int w = 0; w < _isWorkDone.Length; ++w) {
				_isWorkDone[w] = new IsWorkDone<T>() {
					Manager = Manager,
					Name = Name,
					IsDone = IsDone
				};
			}
		}

		/// <summary>
		/// Exclude&lt;ModifiedTime&gt; makes this query and _modifiedQuery disjoint, so an entity
		/// with T is updated by exactly one of the first two passes. Index 0 is the component type
		/// that RunJobs reads from each chunk.
		/// </summary>
		private ComponentType[] _onlyQuery = new ComponentType[] { typeof(T), ComponentType.Exclude<ModifiedTime>() };
		private ComponentType[] _modifiedQuery = new ComponentType[] { typeof(T), typeof(ModifiedTime) };
		/// <summary>
		/// The third pass reads its column by this type and also hands it to each IsWorkDone
		/// object.
		/// </summary>
		private ComponentType _componentType = typeof(T);

		/// <summary>
		/// workCount sets the size of both pools and caps the number of slices per pass. With the
		/// default of 64, a pass covers at most 64 × 128 = 8192 entities, and fewer when chunk
		/// sizes are not multiples of 128.
		/// </summary>
		protected TimeDependentSystem(EntityManager manager, int workCount = 64) {
			// Manager and Name are assigned before the pools are filled, because each work object
			// copies Name when it is created.
			Manager = manager;
			// GetType() yields the runtime type, so Name is the derived class's name rather than
			// this base class's.
			Name = GetType().Name;

			_work = new TimeDependentWork<T>[workCount];
			for (int w = 0; w < _work.Length; ++w) {
				// Execute here binds a delegate to this instance's override of the abstract
				// method.
				_work[w] = new TimeDependentWork<T>() {
					Name = Name,
					Execute = Execute
				};
			}

			_workModified = new ModifiedTimeDependentWork<T>[workCount];
			for (int w = 0; w < _workModified.Length; ++w) {
				_workModified[w] = new ModifiedTimeDependentWork<T>() {
					Name = Name,
					Execute = Execute
				};
			}
		}
		/// <summary>
		/// The default never reports done. A derived class overrides it and calls InitIsWorkDone
		/// for the result to be used.
		/// </summary>
		public virtual bool IsDone(ref T component) { return false; }

		public void RunJobs(float elapsedSeconds, WorkList<WorkHandle> workHandles) {
			// Indexes into _work across all chunks and is reset on every call, so the same work
			// objects are rewritten each frame.
			int work = 0;
			Query query = Manager.Query(_onlyQuery);
			for (int c = 0; c < query.Chunks.Count; ++c) {
				Chunk chunk = query.Chunks[c];
				int entityCount = chunk.Entities.Count;
				// Empty chunks are skipped and consume no work object.
				if (entityCount == 0) continue;

				var componentA = chunk.Get<T>(_onlyQuery[0]);

				// Slices are half-open ranges [Start, End). For a chunk of 300 entities: [0,128),
				// then start 128 and next 256 give [128,256), then next = Min(384,300) = 300 gives
				// [256,300). Start then becomes 300 and the loop ends after three work objects. A
				// chunk of 50 gives the single slice [0,50).
				int next = Math.Min(128, entityCount);
				int start = 0;
				while (start < entityCount) {
					var w = _work[work++];
					w.ElapsedSeconds = elapsedSeconds;
					w.Component = componentA;
					w.Start = start;
					w.End = next;

					// Schedule receives the whole chunk's entity count, not the slice length.
					SystemsManager.Schedule(w, entityCount, workHandles);

					start = next;
					next = Math.Min(next + 128, entityCount);
				}
			}

			// The modified pass counts from its own zero and draws only on _workModified.
			int workModified = 0;
			Query queryModified = Manager.Query(_modifiedQuery);
			for (int c = 0; c < queryModified.Chunks.Count; ++c) {
				Chunk chunk = queryModified.Chunks[c];
				int entityCount = chunk.Entities.Count;
				if (entityCount == 0) continue;

				var componentA = chunk.Get<T>(_modifiedQuery[0]);
				// These work objects get the chunk's ModifiedTime column alongside the component
				// column.
				var modifiedTime = chunk.Get<ModifiedTime>(_modifiedQuery[1]);

				int next = Math.Min(128, entityCount);
				int start = 0;
				while (start < entityCount) {
					var wm = _workModified[workModified++];
					wm.Component = componentA;
					wm.ModifiedTime = modifiedTime;
					wm.Start = start;
					wm.End = next;

					SystemsManager.Schedule(wm, entityCount, workHandles);

					start = next;
					next = Math.Min(next + 128, entityCount);
				}
			}
			// This single call comes after both passes are scheduled, so unmodified and modified
			// slices are queued before it runs. The IsDone pass is scheduled only after it
			// returns.
			SystemsManager.RunSmallBatches();

			if (_isWorkDone != null) {
				int isWorkDone = 0;
				// Queries again with the ModifiedTime-excluding query, so IsDone is checked only
				// for chunks without ModifiedTime.
				Query queryWorkDone = Manager.Query(_onlyQuery);
				for (int c = 0; c < queryWorkDone.Chunks.Count; ++c) {
					Chunk chunk = queryWorkDone.Chunks[c];
					int entityCount = chunk.Entities.Count;
					if (entityCount == 0) continue;

					var componentA = chunk.Get<T>(_componentType);
					int next = Math.Min(128, entityCount);
					int start = 0;
					while (start < entityCount) {
						// Slices are cut in the same 128-entity way as in the first pass. A pool
						// sized to _work.Length therefore has enough entries whenever the first
						// pass did, provided the query returns the same chunks.
						var isWorkD = _isWorkDone[isWorkDone++];
						isWorkD.Component = componentA;
				        // Each IsDone slice also gets the chunk's entity list and component type.
				        // Its Manager was set when InitIsWorkDone created it.
				        isWorkD.Entities = chunk.Entities;
						isWorkD.Start = start;
						isWorkD.End = next;
						isWorkD.ComponentType = _componentType;

						SystemsManager.Schedule(isWorkD, entityCount, workHandles);

						start = next;
						next = Math.Min(next + 128, entityCount);
					}
				}
				// A second flush, for the IsDone slices alone.
				SystemsManager.RunSmallBatches();
			}
		}
	}

	/// <summary>
	/// Two-component form with the same three passes. Its IsDone returns an IsDoneResult whose
	/// default is None.
	/// </summary>
	public abstract class TimeDependentSystem<T1, T2>: ISystem where T1 : struct, IComponentValue where T2 : struct, IComponentValue {
		protected TimeDependentWork<T1, T2>[] _work;
		protected ModifiedTimeDependentWork<T1, T2>[] _workModified;
		protected IsWorkDone<T1, T2>[] _isWorkDone;

		public abstract void Execute(ref T1 componentA, ref T2 componentB, float elapsedSeconds);
		public EntityManager Manager { get; }
		public string Name { get; }

		protected void InitIsWorkDone() {
			_isWorkDone = new IsWorkDone<T1, T2>[_work.Length];
			for (int w = 0; w < _isWorkDone.Length; ++w) {
				_isWorkDone[w] = new IsWorkDone<T1, T2>() {
					Manager = Manager,
					Name = Name,
					IsDone = IsDone
				};
			}
		}

		/// <summary>
		/// Each type position matches an Execute parameter in order. The final Exclude entry keeps
		/// modified chunks out of the first and third passes.
		/// </summary>
		private ComponentType[] _onlyQuery = new ComponentType[] { typeof(T1), typeof(T2), ComponentType.Exclude<ModifiedTime>() };
		private ComponentType[] _modifiedQuery = new ComponentType[] { typeof(T1), typeof(T2), typeof(ModifiedTime) };
		/// <summary>
		/// Holds the same component types without any ModifiedTime entry. The third pass reads its
		/// columns by this array and hands the whole array to each IsWorkDone object as
		/// ComponentTypes.
		/// </summary>
		private ComponentType[] _allQuery = new ComponentType[] { typeof(T1), typeof(T2) };

		protected TimeDependentSystem(EntityManager manager, int workCount = 64) {
			Manager = manager;
			Name = GetType().Name;

			_work = new TimeDependentWork<T1, T2>[workCount];
			for (int w = 0; w < _work.Length; ++w) {
				_work[w] = new TimeDependentWork<T1, T2>() {
					Name = Name,
					Execute = Execute
				};
			}

			_workModified = new ModifiedTimeDependentWork<T1, T2>[workCount];
			for (int w = 0; w < _workModified.Length; ++w) {
				_workModified[w] = new ModifiedTimeDependentWork<T1, T2>() {
					Name = Name,
					Execute = Execute
				};
			}
		}
		/// <summary>
		/// Returns None for every entity unless overridden. An override chooses the IsDoneResult
		/// per entity.
		/// </summary>
		public virtual IsDoneResult IsDone(ref T1 componentA, ref T2 componentB) { return IsDoneResult.None; }

		public void RunJobs(float elapsedSeconds, WorkList<WorkHandle> workHandles) {
			int work = 0;
			Query query = Manager.Query(_onlyQuery);
			for (int c = 0; c < query.Chunks.Count; ++c) {
				Chunk chunk = query.Chunks[c];
				int entityCount = chunk.Entities.Count;
				if (entityCount == 0) continue;

				// The indices into _onlyQuery follow the order of the type parameters, so
				// reordering that array requires matching changes to these reads.
				var componentA = chunk.Get<T1>(_onlyQuery[0]);
				var componentB = chunk.Get<T2>(_onlyQuery[1]);

				int next = Math.Min(128, entityCount);
				int start = 0;
				while (start < entityCount) {
					var w = _work[work++];
					w.ElapsedSeconds = elapsedSeconds;
					w.ComponentA = componentA;
					w.ComponentB = componentB;
					w.Start = start;
					w.End = next;

					SystemsManager.Schedule(w, entityCount, workHandles);

					start = next;
					next = Math.Min(next + 128, entityCount);
				}
			}

			int workModified = 0;
			Query queryModified = Manager.Query(_modifiedQuery);
			for (int c = 0; c < queryModified.Chunks.Count; ++c) {
				Chunk chunk = queryModified.Chunks[c];
				int entityCount = chunk.Entities.Count;
				if (entityCount == 0) continue;

				var componentA = chunk.Get<T1>(_modifiedQuery[0]);
				var componentB = chunk.Get<T2>(_modifiedQuery[1]);
				// ModifiedTime sits at index 2 here, after the two component types.
				var modifiedTime = chunk.Get<ModifiedTime>(_modifiedQuery[2]);

				int next = Math.Min(128, entityCount);
				int start = 0;
				while (start < entityCount) {
					var wm = _workModified[workModified++];
					wm.ComponentA = componentA;
					wm.ComponentB = componentB;
					wm.ModifiedTime = modifiedTime;
					wm.Start = start;
					wm.End = next;

					SystemsManager.Schedule(wm, entityCount, workHandles);

					start = next;
					next = Math.Min(next + 128, entityCount);
				}
			}
			// Flushes the unmodified and modified slices together, as in the single-component
			// form.
			SystemsManager.RunSmallBatches();

			if (_isWorkDone != null) {
				int isWorkDone = 0;
				// Uses the same ModifiedTime-excluding query as the first pass.
				Query queryWorkDone = Manager.Query(_onlyQuery);
				for (int c = 0; c < queryWorkDone.Chunks.Count; ++c) {
					Chunk chunk = queryWorkDone.Chunks[c];
					int entityCount = chunk.Entities.Count;
					if (entityCount == 0) continue;

					// Reads columns by _allQuery rather than _onlyQuery. Both hold the component
					// types in the same leading positions.
					var componentA = chunk.Get<T1>(_allQuery[0]);
					var componentB = chunk.Get<T2>(_allQuery[1]);

					int next = Math.Min(128, entityCount);
					int start = 0;
					while (start < entityCount) {
						var isWorkD = _isWorkDone[isWorkDone++];
						isWorkD.ComponentA = componentA;
						isWorkD.ComponentB = componentB;
				        isWorkD.Entities = chunk.Entities;
						isWorkD.Start = start;
						isWorkD.End = next;
						// Every IsWorkDone object receives the same _allQuery array instance.
						isWorkD.ComponentTypes = _allQuery;

						SystemsManager.Schedule(isWorkD, entityCount, workHandles);

						start = next;
						next = Math.Min(next + 128, entityCount);
					}
				}
				SystemsManager.RunSmallBatches();
			}
		}
	}
	/// <summary>
	/// Three-component form. It adds DefaultWorkers as a named default pool size.
	/// </summary>
	public abstract class TimeDependentSystem<T1, T2, T3>: ISystem where T1 : struct, IComponentValue where T2 : struct, IComponentValue where T3 : struct, IComponentValue {
		protected TimeDependentWork<T1, T2, T3>[] _work;
		protected ModifiedTimeDependentWork<T1, T2, T3>[] _workModified;
		protected IsWorkDone<T1, T2, T3>[] _isWorkDone;
		/// <summary>
		/// Gives the default size of _work and _workModified, and through _work.Length also of the
		/// IsDone pool.
		/// </summary>
		protected const int DefaultWorkers = 64;

		public abstract void Execute(ref T1 componentA, ref T2 componentB, ref T3 componentC, float elapsedSeconds);
		public EntityManager Manager { get; }
		public string Name { get; }

		protected void InitIsWorkDone() {
			_isWorkDone = new IsWorkDone<T1, T2, T3>[_work.Length];
			for (int w = 0; w < _isWorkDone.Length; ++w) {
				_isWorkDone[w] = new IsWorkDone<T1, T2, T3>() {
					Manager = Manager,
					Name = Name,
					IsDone = IsDone
				};
			}
		}

		private ComponentType[] _onlyQuery = new ComponentType[] { typeof(T1), typeof(T2), typeof(T3), ComponentType.Exclude<ModifiedTime>() };
		private ComponentType[] _modifiedQuery = new ComponentType[] { typeof(T1), typeof(T2), typeof(T3), typeof(ModifiedTime) };
		/// <summary>
		/// Used only by the third pass, for reading columns and as ComponentTypes.
		/// </summary>
		private ComponentType[] _allQuery = new ComponentType[] { typeof(T1), typeof(T2), typeof(T3) };

		/// <summary>
		/// workCount defaults to DefaultWorkers. A larger value is needed when one pass yields more
		/// than 64 slices.
		/// </summary>
		protected TimeDependentSystem(EntityManager manager, int workCount = DefaultWorkers) {
			Manager = manager;
			Name = GetType().Name;

			_work = new TimeDependentWork<T1, T2, T3>[workCount];
			for (int w = 0; w < _work.Length; ++w) {
				_work[w] = new TimeDependentWork<T1, T2, T3>() {
					Name = Name,
					Execute = Execute
				};
			}

			_workModified = new ModifiedTimeDependentWork<T1, T2, T3>[workCount];
			for (int w = 0; w < _workModified.Length; ++w) {
				_workModified[w] = new ModifiedTimeDependentWork<T1, T2, T3>() {
					Name = Name,
					Execute = Execute
				};
			}
		}
		/// <summary>
		/// The default reports None for every entity. An override receives all three components by
		/// reference.
		/// </summary>
		public virtual IsDoneResult IsDone(ref T1 componentA, ref T2 componentB, ref T3 componentC) { return IsDoneResult.None; }

		public void RunJobs(float elapsedSeconds, WorkList<WorkHandle> workHandles) {
			int work = 0;
			Query query = Manager.Query(_onlyQuery);
			for (int c = 0; c < query.Chunks.Count; ++c) {
				Chunk chunk = query.Chunks[c];
				int entityCount = chunk.Entities.Count;
				if (entityCount == 0) continue;

				var componentA = chunk.Get<T1>(_onlyQuery[0]);
				var componentB = chunk.Get<T2>(_onlyQuery[1]);
				var componentC = chunk.Get<T3>(_onlyQuery[2]);

				int next = Math.Min(128, entityCount);
				int start = 0;
				while (start < entityCount) {
					var w = _work[work++];
					w.ElapsedSeconds = elapsedSeconds;
					w.ComponentA = componentA;
					w.ComponentB = componentB;
					w.ComponentC = componentC;
					w.Start = start;
					w.End = next;

					SystemsManager.Schedule(w, entityCount, workHandles);

					start = next;
					next = Math.Min(next + 128, entityCount);
				}
			}

			int workModified = 0;
			Query queryModified = Manager.Query(_modifiedQuery);
			for (int c = 0; c < queryModified.Chunks.Count; ++c) {
				Chunk chunk = queryModified.Chunks[c];
				int entityCount = chunk.Entities.Count;
				if (entityCount == 0) continue;

				var componentA = chunk.Get<T1>(_modifiedQuery[0]);
				var componentB = chunk.Get<T2>(_modifiedQuery[1]);
				var componentC = chunk.Get<T3>(_modifiedQuery[2]);
				// ModifiedTime sits at index 3, after the three component types.
				var modifiedTime = chunk.Get<ModifiedTime>(_modifiedQuery[3]);

				int next = Math.Min(128, entityCount);
				int start = 0;
				while (start < entityCount) {
					var wm = _workModified[workModified++];
					wm.ComponentA = componentA;
					wm.ComponentB = componentB;
					wm.ComponentC = componentC;
					wm.ModifiedTime = modifiedTime;
					wm.Start = start;
					wm.End = next;

					SystemsManager.Schedule(wm, entityCount, workHandles);

					start = next;
					next = Math.Min(next + 128, entityCount);
				}
			}
			// Runs the queued update and modified slices before the IsDone pass begins.
			SystemsManager.RunSmallBatches();

			if (_isWorkDone != null) {
				int isWorkDone = 0;
				// Visits only chunks without ModifiedTime, as in the other forms.
				Query queryWorkDone = Manager.Query(_onlyQuery);
				for (int c = 0; c < queryWorkDone.Chunks.Count; ++c) {
					Chunk chunk = queryWorkDone.Chunks[c];
					int entityCount = chunk.Entities.Count;
					if (entityCount == 0) continue;

					var componentA = chunk.Get<T1>(_allQuery[0]);
					var componentB = chunk.Get<T2>(_allQuery[1]);
					var componentC = chunk.Get<T3>(_allQuery[2]);

					int next = Math.Min(128, entityCount);
					int start = 0;
					while (start < entityCount) {
						var isWorkD = _isWorkDone[isWorkDone++];
						isWorkD.ComponentA = componentA;
						isWorkD.ComponentB = componentB;
						isWorkD.ComponentC = componentC;
				        isWorkD.Entities = chunk.Entities;
						isWorkD.Start = start;
						isWorkD.End = next;
						// Passes the shared three-type array, so every IsWorkDone object sees the
						// same instance.
						isWorkD.ComponentTypes = _allQuery;

						SystemsManager.Schedule(isWorkD, entityCount, workHandles);

						start = next;
						next = Math.Min(next + 128, entityCount);
					}
				}
				SystemsManager.RunSmallBatches();
			}
		}
	}
	/// <summary>
	/// Four-component form. Unlike the narrower forms, its first two passes also give each work
	/// object the chunk's entity list.
	/// </summary>
	public abstract class TimeDependentSystem<T1, T2, T3, T4>: ISystem where T1 : struct, IComponentValue where T2 : struct, IComponentValue where T3 : struct, IComponentValue where T4 : struct, IComponentValue {
		protected TimeDependentWork<T1, T2, T3, T4>[] _work;
		protected ModifiedTimeDependentWork<T1, T2, T3, T4>[] _workModified;
		protected IsWorkDone<T1, T2, T3, T4>[] _isWorkDone;
		/// <summary>
		/// Has the same role and value as in the three-component form.
		/// </summary>
		protected const int DefaultWorkers = 64;

		/// <summary>
		/// Overrides receive the four components by reference together with the frame's elapsed
		/// seconds.
		/// </summary>
		public abstract void Execute(ref T1 componentA, ref T2 componentB, ref T3 componentC, ref T4 compnentD, float elapsedSeconds);
		public EntityManager Manager { get; }
		public string Name { get; }

		protected void InitIsWorkDone() {
			_isWorkDone = new IsWorkDone<T1, T2, T3, T4>[_work.Length];
			for (int w = 0; w < _isWorkDone.Length; ++w) {
				_isWorkDone[w] = new IsWorkDone<T1, T2, T3, T4>() {
					Manager = Manager,
					Name = Name,
					IsDone = IsDone
				};
			}
		}

		private ComponentType[] _onlyQuery = new ComponentType[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4), ComponentType.Exclude<ModifiedTime>() };
		private ComponentType[] _modifiedQuery = new ComponentType[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(ModifiedTime) };
		/// <summary>
		/// Lists the four component types without ModifiedTime, for the third pass.
		/// </summary>
		private ComponentType[] _allQuery = new ComponentType[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4) };

		protected TimeDependentSystem(EntityManager manager, int workCount = DefaultWorkers) {
			Manager = manager;
			Name = GetType().Name;

			_work = new TimeDependentWork<T1, T2, T3, T4>[workCount];
			for (int w = 0; w < _work.Length; ++w) {
				_work[w] = new TimeDependentWork<T1, T2, T3, T4>() {
					Name = Name,
					Execute = Execute
				};
			}

			_workModified = new ModifiedTimeDependentWork<T1, T2, T3, T4>[workCount];
			for (int w = 0; w < _workModified.Length; ++w) {
				_workModified[w] = new ModifiedTimeDependentWork<T1, T2, T3, T4>() {
					Name = Name,
					Execute = Execute
				};
			}
		}
		/// <summary>
		/// Returns None for every entity unless overridden.
		/// </summary>
		public virtual IsDoneResult IsDone(ref T1 componentA, ref T2 componentB, ref T3 componentC, ref T4 componentD) { return IsDoneResult.None; }

		public void RunJobs(float elapsedSeconds, WorkList<WorkHandle> workHandles) {
			int work = 0;
			Query query = Manager.Query(_onlyQuery);
			for (int c = 0; c < query.Chunks.Count; ++c) {
				Chunk chunk = query.Chunks[c];
				int entityCount = chunk.Entities.Count;
				if (entityCount == 0) continue;

				var componentA = chunk.Get<T1>(_onlyQuery[0]);
				var componentB = chunk.Get<T2>(_onlyQuery[1]);
				var componentC = chunk.Get<T3>(_onlyQuery[2]);
				var componentD = chunk.Get<T4>(_onlyQuery[3]);

				int next = Math.Min(128, entityCount);
				int start = 0;
				while (start < entityCount) {
					var w = _work[work++];
					w.ElapsedSeconds = elapsedSeconds;
					// This form passes Entities to the update work objects as well. The narrower
					// forms do this only in the IsDone pass.
					w.Entities = chunk.Entities;
					w.ComponentA = componentA;
					w.ComponentB = componentB;
					w.ComponentC = componentC;
					w.ComponentD = componentD;
					w.Start = start;
					w.End = next;

					SystemsManager.Schedule(w, entityCount, workHandles);

					start = next;
					next = Math.Min(next + 128, entityCount);
				}
			}

			int workModified = 0;
			Query queryModified = Manager.Query(_modifiedQuery);
			for (int c = 0; c < queryModified.Chunks.Count; ++c) {
				Chunk chunk = queryModified.Chunks[c];
				int entityCount = chunk.Entities.Count;
				if (entityCount == 0) continue;

				var componentA = chunk.Get<T1>(_modifiedQuery[0]);
				var componentB = chunk.Get<T2>(_modifiedQuery[1]);
				var componentC = chunk.Get<T3>(_modifiedQuery[2]);
				var componentD = chunk.Get<T4>(_modifiedQuery[3]);
				// ModifiedTime sits at index 4, after the four component types.
				var modifiedTime = chunk.Get<ModifiedTime>(_modifiedQuery[4]);

				int next = Math.Min(128, entityCount);
				int start = 0;
				while (start < entityCount) {
					var wm = _workModified[workModified++];
					// Modified work objects here also get the chunk's entity list.
					wm.Entities = chunk.Entities;
					wm.ComponentA = componentA;
					wm.ComponentB = componentB;
					wm.ComponentC = componentC;
					wm.ComponentD = componentD;
					wm.ModifiedTime = modifiedTime;
					wm.Start = start;
					wm.End = next;

					SystemsManager.Schedule(wm, entityCount, workHandles);

					start = next;
					next = Math.Min(next + 128, entityCount);
				}
			}
			// Flushes both update passes before any IsDone slice is scheduled.
			SystemsManager.RunSmallBatches();

			if (_isWorkDone != null) {
				int isWorkDone = 0;
				// Runs the ModifiedTime-excluding query a third time, so chunks created or emptied
				// by the update passes are reflected here.
				Query queryWorkDone = Manager.Query(_onlyQuery);
				for (int c = 0; c < queryWorkDone.Chunks.Count; ++c) {
					Chunk chunk = queryWorkDone.Chunks[c];
					int entityCount = chunk.Entities.Count;
					if (entityCount == 0) continue;

					var componentA = chunk.Get<T1>(_allQuery[0]);
					var componentB = chunk.Get<T2>(_allQuery[1]);
					var componentC = chunk.Get<T3>(_allQuery[2]);
					var componentD = chunk.Get<T4>(_allQuery[3]);

					int next = Math.Min(128, entityCount);
					int start = 0;
					while (start < entityCount) {
						var isWorkD = _isWorkDone[isWorkDone++];
						isWorkD.ComponentA = componentA;
						isWorkD.ComponentB = componentB;
						isWorkD.ComponentC = componentC;
						isWorkD.ComponentD = componentD;
				        isWorkD.Entities = chunk.Entities;
						isWorkD.Start = start;
						isWorkD.End = next;
						// Every IsWorkDone object shares the four-type _allQuery array.
						isWorkD.ComponentTypes = _allQuery;

						SystemsManager.Schedule(isWorkD, entityCount, workHandles);

						start = next;
						next = Math.Min(next + 128, entityCount);
					}
				}
				// This last flush runs the IsDone slices queued above.
				SystemsManager.RunSmallBatches();
			}
		}
	}
}
