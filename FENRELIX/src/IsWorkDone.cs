/*
 * Work items that test entities in a chunk slice with an IsDone callback and queue removal of
 * finished components on the manager's command buffer. The single-type form removes ComponentType
 * when the callback returns true. The multi-type forms read an IsDoneResult bit set and remove the
 * type at the matching position in ComponentTypes. Entities must be the same chunk's entity list,
 * so that Entities[i] belongs to the components at index i.
 */
using FENRELIX.Code.Helpers;

namespace FENRELIX
{
	public sealed class IsWorkDone<T> : IWork
		where T : struct, IComponentValue
	{
		public string Name;
		public EntityManager Manager;
		public IsDoneFunc<T> IsDone;
		public ComponentData<T> Component;
		public ComponentType ComponentType;
		public WorkList<Entity> Entities;
		public int Start;
		public int End;

		public void Run()
		{
			using (Profile.Zone(Name))
			{
				// The removal is requested through CmdBuffer rather than applied by this loop to
				// the arrays it is walking.
				for (int i = Start; i < End; ++i)
					if (IsDone(ref Component.Value[i]))
						Manager.CmdBuffer.RemoveComponent(Entities[i], ComponentType);
			}
		}
	}

	public sealed class IsWorkDone<T1, T2> : IWork
		where T1 : struct, IComponentValue
		where T2 : struct, IComponentValue
	{
		public string Name;
		public EntityManager Manager;
		public IsDoneFunc<T1, T2> IsDone;
		public ComponentData<T1> ComponentA;
		public ComponentData<T2> ComponentB;
		/// <summary>
		/// Order must match T1, T2: entry 0 is removed for the First flag and entry 1 for Second.
		/// </summary>
		public ComponentType[] ComponentTypes;
		public WorkList<Entity> Entities;
		public int Start;
		public int End;

		public void Run()
		{
			for (int i = Start; i < End; ++i)
			{
				var result = IsDone(ref ComponentA.Value[i], ref ComponentB.Value[i]);
				// The flags are tested independently, so a result with First and Second both set
				// removes both types from the same entity, and a result of zero removes nothing.
				if ((result & IsDoneResult.First) != 0)
					Manager.CmdBuffer.RemoveComponent(Entities[i], ComponentTypes[0]);
				if ((result & IsDoneResult.Second) != 0)
					Manager.CmdBuffer.RemoveComponent(Entities[i], ComponentTypes[1]);
			}
		}
	}

	public sealed class IsWorkDone<T1, T2, T3> : IWork
		where T1 : struct, IComponentValue
		where T2 : struct, IComponentValue
		where T3 : struct, IComponentValue
	{
		public string Name;
		public EntityManager Manager;
		public IsDoneFunc<T1, T2, T3> IsDone;
		public ComponentData<T1> ComponentA;
		public ComponentData<T2> ComponentB;
		public ComponentData<T3> ComponentC;
		/// <summary>
		/// Three entries are needed, one for each of the flags First, Second and Third, in the
		/// order T1, T2, T3.
		/// </summary>
		public ComponentType[] ComponentTypes;
		public WorkList<Entity> Entities;
		public int Start;
		public int End;

		public void Run()
		{
			using (Profile.Zone(Name))
			{
				for (int i = Start; i < End; ++i)
				{
					var result = IsDone(ref ComponentA.Value[i], ref ComponentB.Value[i], ref ComponentC.Value[i]);
					// For example, a result with First and Third set queues removal of
					// ComponentTypes[0] and ComponentTypes[2] and keeps the second type.
					if ((result & IsDoneResult.First) != 0)
						Manager.CmdBuffer.RemoveComponent(Entities[i], ComponentTypes[0]);
					if ((result & IsDoneResult.Second) != 0)
						Manager.CmdBuffer.RemoveComponent(Entities[i], ComponentTypes[1]);
					if ((result & IsDoneResult.Third) != 0)
						Manager.CmdBuffer.RemoveComponent(Entities[i], ComponentTypes[2]);
				}
			}
		}
	}

	public sealed class IsWorkDone<T1, T2, T3, T4> : IWork
		where T1 : struct, IComponentValue
		where T2 : struct, IComponentValue
		where T3 : struct, IComponentValue
		where T4 : struct, IComponentValue
	{
		public string Name;
		public EntityManager Manager;
		public IsDoneFunc<T1, T2, T3, T4> IsDone;
		public ComponentData<T1> ComponentA;
		public ComponentData<T2> ComponentB;
		public ComponentData<T3> ComponentC;
		public ComponentData<T4> ComponentD;
		/// <summary>
		/// Four entries, indexed by the flags First to Fourth in type order.
		/// </summary>
		public ComponentType[] ComponentTypes;
		public WorkList<Entity> Entities;
		public int Start;
		public int End;

		public void Run()
		{
			using (Profile.Zone(Name))
			{
				for (int i = Start; i < End; ++i)
				{
					var result = IsDone(ref ComponentA.Value[i], ref ComponentB.Value[i], ref ComponentC.Value[i], ref ComponentD.Value[i]);
					if ((result & IsDoneResult.First) != 0)
						Manager.CmdBuffer.RemoveComponent(Entities[i], ComponentTypes[0]);
					if ((result & IsDoneResult.Second) != 0)
						Manager.CmdBuffer.RemoveComponent(Entities[i], ComponentTypes[1]);
					if ((result & IsDoneResult.Third) != 0)
						Manager.CmdBuffer.RemoveComponent(Entities[i], ComponentTypes[2]);
					if ((result & IsDoneResult.Fourth) != 0)
						Manager.CmdBuffer.RemoveComponent(Entities[i], ComponentTypes[3]);
				}
			}
		}
	}
}
