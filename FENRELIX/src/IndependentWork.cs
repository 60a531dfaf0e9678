/*
 * Work items that run a per-entity callback over a slice of one chunk without any time step,
 * passing one to four component arrays by reference at the same index. A system fills the fields
 * and hands the item to a worker, and Run walks the slice inside a profiling zone named by Name.
 */
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
	public sealed class IndependentWork<T> : IWork
		where T : struct, IComponentValue
	{
		public string Name;
		public ExecuteFunc<T> Execute;
		public ComponentData<T> Component;
		/// <summary>
		/// Start is inclusive and End exclusive: Start 0 with End equal to the chunk's entity count
		/// covers the whole chunk, and Start equal to End does nothing.
		/// </summary>
		public int Start;
		public int End;

		public void Run()
		{
			using (Profile.Zone(Name))
			{
				for (int i = Start; i < End; ++i)
					Execute(ref Component.Value[i]);
			}
		}
	}

	public sealed class IndependentWork<T1, T2> : IWork
		where T1 : struct, IComponentValue
		where T2 : struct, IComponentValue
	{
		public string Name;
		public ExecuteFunc<T1, T2> Execute;
		public ComponentData<T1> ComponentA;
		public ComponentData<T2> ComponentB;
		public int Start;
		public int End;

		public void Run()
		{
			using (Profile.Zone(Name))
			{
				// Index i must address the same entity in both arrays, so the two ComponentData
				// have to come from the same chunk.
				for (int i = Start; i < End; ++i)
					Execute(ref ComponentA.Value[i], ref ComponentB.Value[i]);
			}
		}
	}

	public sealed class IndependentWork<T1, T2, T3> : IWork
		where T1 : struct, IComponentValue
		where T2 : struct, IComponentValue
		where T3 : struct, IComponentValue
	{
		public string Name;
		public ExecuteFunc<T1, T2, T3> Execute;
		public ComponentData<T1> ComponentA;
		public ComponentData<T2> ComponentB;
		public ComponentData<T3> ComponentC;
		public int Start;
		public int End;

		public void Run()
		{
			using (Profile.Zone(Name))
			{
				for (int i = Start; i < End; ++i)
					Execute(ref ComponentA.Value[i], ref ComponentB.Value[i], ref ComponentC.Value[i]);
			}
		}
	}

	public sealed class IndependentWork<T1, T2, T3, T4> : IWork
		where T1 : struct, IComponentValue
		where T2 : struct, IComponentValue
		where T3 : struct, IComponentValue
		where T4 : struct, IComponentValue
	{
		public string Name;
		public ExecuteFunc<T1, T2, T3, T4> Execute;
		public WorkList<Entity> Entities;
		public ComponentData<T1> ComponentA;
		public ComponentData<T2> ComponentB;
		public ComponentData<T3> ComponentC;
		public ComponentData<T4> ComponentD;
		public int Start;
		public int End;

		public void Run()
		{
			using (Profile.Zone(Name))
			{
				for (int i = Start; i < End; ++i)
					Execute(ref ComponentA.Value[i], ref ComponentB.Value[i], ref ComponentC.Value[i], ref ComponentD.Value[i]);
			}
		}
	}
}
