/*
 * Work items that run a per-entity callback with a time step over a slice of one chunk, passing
 * one to four component arrays by reference at the same index. The TimeDependentWork forms pass
 * one shared ElapsedSeconds to every entity. The ModifiedTimeDependentWork forms instead read each
 * entity's own ModifiedTime, which must come from the same chunk. A system fills the fields before
 * handing an item to a worker, and Run walks from Start up to End, in most forms inside a
 * profiling zone named by Name.
 */
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
	public sealed class TimeDependentWork<T> : IWork
		where T : struct, IComponentValue
	{
		public string Name;
		public TimeDependentFunc<T> Execute;
		public ComponentData<T> Component;
		public int Start;
		/// <summary>
		/// Start is inclusive and End exclusive, so Start equal to End does no work.
		/// </summary>
		public int End;
		/// <summary>
		/// Set for each dispatch; every entity in the slice gets this same step.
		/// </summary>
		public float ElapsedSeconds;

		public void Run()
		{
			using (Profile.Zone(Name))
			{
				for (int i = Start; i < End; ++i)
					Execute(ref Component.Value[i], ElapsedSeconds);
			}
		}
	}

	/// <summary>
	/// There is no ElapsedSeconds field here: the step for entity i is ModifiedTime.Value[i].Value.
	/// </summary>
	public sealed class ModifiedTimeDependentWork<T> : IWork
		where T : struct, IComponentValue
	{
		public string Name;
		public TimeDependentFunc<T> Execute;
		public ComponentData<T> Component;
		public ComponentData<ModifiedTime> ModifiedTime;
		public int Start;
		public int End;

		public void Run()
		{
			using (Profile.Zone(Name))
			{
				// An entity whose stored time is 0.25 advances by 0.25, regardless of the frame's
				// elapsed time.
				for (int i = Start; i < End; ++i)
					Execute(ref Component.Value[i], ModifiedTime.Value[i].Value);
			}
		}
	}

	public sealed class TimeDependentWork<T1, T2> : IWork
		where T1 : struct, IComponentValue
		where T2 : struct, IComponentValue
	{
		public string Name;
		public TimeDependentFunc<T1, T2> Execute;
		public ComponentData<T1> ComponentA;
		public ComponentData<T2> ComponentB;
		public int Start;
		public int End;
		public float ElapsedSeconds;

		public void Run()
		{
			using (Profile.Zone(Name))
			{
				for (int i = Start; i < End; ++i)
					Execute(ref ComponentA.Value[i], ref ComponentB.Value[i], ElapsedSeconds);
			}
		}
	}

	public sealed class ModifiedTimeDependentWork<T1, T2> : IWork
		where T1 : struct, IComponentValue
		where T2 : struct, IComponentValue
	{
		public string Name;
		public TimeDependentFunc<T1, T2> Execute;
		public ComponentData<T1> ComponentA;
		public ComponentData<T2> ComponentB;
		/// <summary>
		/// Must be indexed like ComponentA and ComponentB, with one entry per entity in the chunk.
		/// </summary>
		public ComponentData<ModifiedTime> ModifiedTime;
		public int Start;
		public int End;

		public void Run()
		{
			// Each entity's own time is passed where the other forms pass ElapsedSeconds.
			for (int i = Start; i < End; ++i)
				Execute(ref ComponentA.Value[i], ref ComponentB.Value[i], ModifiedTime.Value[i].Value);
		}
	}

	public sealed class TimeDependentWork<T1, T2, T3> : IWork
		where T1 : struct, IComponentValue
		where T2 : struct, IComponentValue
		where T3 : struct, IComponentValue
	{
		public string Name;
		public TimeDependentFunc<T1, T2, T3> Execute;
		public ComponentData<T1> ComponentA;
		public ComponentData<T2> ComponentB;
		public ComponentData<T3> ComponentC;
		public int Start;
		public int End;
		public float ElapsedSeconds;

		public void Run()
		{
			using (Profile.Zone(Name))
			{
				// All three components of entity i are updated in one call, so the callback can
				// read one and write another.
				for (int i = Start; i < End; ++i)
					Execute(ref ComponentA.Value[i], ref ComponentB.Value[i], ref ComponentC.Value[i], ElapsedSeconds);
			}
		}
	}

	public sealed class ModifiedTimeDependentWork<T1, T2, T3> : IWork
		where T1 : struct, IComponentValue
		where T2 : struct, IComponentValue
		where T3 : struct, IComponentValue
	{
		public string Name;
		public TimeDependentFunc<T1, T2, T3> Execute;
		public ComponentData<T1> ComponentA;
		public ComponentData<T2> ComponentB;
		public ComponentData<T3> ComponentC;
		public ComponentData<ModifiedTime> ModifiedTime;
		public int Start;
		public int End;

		public void Run()
		{
			using (Profile.Zone(Name))
			{
				for (int i = Start; i < End; ++i)
					Execute(ref ComponentA.Value[i], ref ComponentB.Value[i], ref ComponentC.Value[i], ModifiedTime.Value[i].Value);
			}
		}
	}

	public sealed class TimeDependentWork<T1, T2, T3, T4> : IWork
		where T1 : struct, IComponentValue
		where T2 : struct, IComponentValue
		where T3 : struct, IComponentValue
		where T4 : struct, IComponentValue
	{
		public string Name;
		public TimeDependentFunc<T1, T2, T3, T4> Execute;
		public WorkList<Entity> Entities;
		public ComponentData<T1> ComponentA;
		public ComponentData<T2> ComponentB;
		public ComponentData<T3> ComponentC;
		public ComponentData<T4> ComponentD;
		public int Start;
		public int End;
		public float ElapsedSeconds;

		public void Run()
		{
			using (Profile.Zone(Name))
			{
				// For example, with ElapsedSeconds at 0.1, every entity from Start to End receives
				// a step of 0.1.
				for (int i = Start; i < End; ++i)
					Execute(ref ComponentA.Value[i], ref ComponentB.Value[i], ref ComponentC.Value[i], ref ComponentD.Value[i], ElapsedSeconds);
			}
		}
	}

	public sealed class ModifiedTimeDependentWork<T1, T2, T3, T4> : IWork
		where T1 : struct, IComponentValue
		where T2 : struct, IComponentValue
		where T3 : struct, IComponentValue
		where T4 : struct, IComponentValue
	{
		public string Name;
		public TimeDependentFunc<T1, T2, T3, T4> Execute;
		public WorkList<Entity> Entities;
		public ComponentData<T1> ComponentA;
		public ComponentData<T2> ComponentB;
		public ComponentData<T3> ComponentC;
		public ComponentData<T4> ComponentD;
		/// <summary>
		/// Read as a fifth parallel array; its Value at index i replaces the shared step.
		/// </summary>
		public ComponentData<ModifiedTime> ModifiedTime;
		public int Start;
		public int End;

		public void Run()
		{
			using (Profile.Zone(Name))
			{
				for (int i = Start; i < End; ++i)
					Execute(ref ComponentA.Value[i], ref ComponentB.Value[i], ref ComponentC.Value[i], ref ComponentD.Value[i], ModifiedTime.Value[i].Value);
			}
		}
	}
}
