/*
 * Sets each entity's Rotation from its movement direction, for entities carrying
 * RotateWithGravity. RunJobs splits entities into three queries by whether they have
 * UpwardVelocity and Speed. It sends one preallocated job per non-empty chunk to WorkerManager and
 * adds each handle to workHandles. Jobs with speed build a velocity from the animation body's
 * angle, jobs with upward velocity fold that velocity in on Y, and the angle of the result becomes
 * the rotation.
 */
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
	public class RotateWithGravitySystem : ISystem
	{
		#region Public

		public EntityManager Manager { get; }
		public string Name { get; } = "RotateWithGravitySystem";

		public RotateWithGravitySystem( EntityManager manager )
		{
			Manager = manager;
			// Jobs are created once and reused, so each query can use at most 64 non-empty chunks
			// per call, one job per chunk.
			_work = new IndependentWork<AnimHandle, Rotation, UpwardVelocity, Speed>[64];
			for( int i = 0 ; i != 64 ; ++i )
			{
				_work[i] = new IndependentWork<AnimHandle, Rotation, UpwardVelocity, Speed>()
				{
					Name = Name,
					Execute = Execute
				};
			}

			_work2 = new IndependentWork<AnimHandle, Rotation, Speed>[64];
			for( int i = 0 ; i != 64 ; ++i )
			{
				_work2[i] = new IndependentWork<AnimHandle, Rotation, Speed>()
				{
					Name = Name,
					Execute = Execute
				};
			}

			_work3 = new IndependentWork<Rotation, UpwardVelocity>[64];
			for( int i = 0 ; i != 64 ; ++i )
			{
				_work3[i] = new IndependentWork<Rotation, UpwardVelocity>()
				{
					Name = Name,
					Execute = Execute
				};
			}
		}

		void Execute( ref AnimHandle animHandle, ref Rotation rotation, ref UpwardVelocity upwardVelocity, ref Speed speed )
		{
			var anim = AnimationManager.Get( animHandle );
			// The velocity points along the body's angle with length equal to speed, then upward
			// velocity is subtracted from Y. A unit vector (1, 0) with speed 5 and upward velocity
			// 3 gives (5, -3), which is passed to GetAngle as (3, 5).
			var vel = Functions.CalcUnitVector( anim.OwnBody.Angle ) * speed.Value;
			vel.Y -= upwardVelocity.Value;
			rotation.Value = Functions.GetAngle( -vel.Y, vel.X );
		}

		void Execute( ref Rotation rotation, ref UpwardVelocity upwardVelocity )
		{
			// Without speed, the direction comes from upward velocity alone, with a zero second
			// argument.
			rotation.Value = Functions.GetAngle( upwardVelocity.Value,0 );
		}

		void Execute( ref AnimHandle animHandle, ref Rotation rotation, ref Speed speed )
		{
			var anim = AnimationManager.Get( animHandle );
			var vel = Functions.CalcUnitVector( anim.OwnBody.Angle ) * speed.Value;
			rotation.Value = Functions.GetAngle( -vel.Y, vel.X );
		}

		public void RunJobs( float elapsedSeconds, WorkList<WorkHandle> workHandles )
		{
			// w, w2 and w3 count the jobs used per query and restart at 0 on each call. The same
			// job objects are therefore refilled every frame, so the previous frame's work has to
			// finish first.
			int w = 0;
			var query = Manager.Query( _query );
			for( int i = 0 ; i != query.Chunks.Count ; ++i )
			{
				var chunk = query.Chunks[i];
				var count = chunk.Entities.Count;
				if( count == 0 )
					continue;

				var animHandle = chunk.Get<AnimHandle>( _query[0] );
				// Columns are read with entries of _query; at indices 0, 2, 3 and 4, the types
				// read in the later loops are the same types requested by _query2 and _query3.
				var rotation = chunk.Get<Rotation>( _query[2] );
				var upwardVelocity = chunk.Get<UpwardVelocity>( _query[3] );
				var speed = chunk.Get<Speed>( _query[4] );

				var job = _work[w++];
				job.ComponentA = animHandle;
				job.ComponentB = rotation;
				job.ComponentC = upwardVelocity;
				job.ComponentD = speed;
				// One job covers the whole chunk, from 0 to count.
				job.Start = 0;
				job.End = count;

				workHandles.Add( WorkerManager.AddWorkerCmd( job ) );
			}

			// requires gravity but no upward velocity
			var w2 = 0;
			var query2 = Manager.Query( _query2 );
			for( int i = 0 ; i != query2.Chunks.Count ; ++i )
			{
				var chunk = query2.Chunks[i];
				var count = chunk.Entities.Count;
				if( count == 0 )
					continue;

				var animHandle = chunk.Get<AnimHandle>( _query[0] );
				var rotation = chunk.Get<Rotation>( _query[2] );
				var speed = chunk.Get<Speed>( _query[4] );

				var job = _work2[w2++];
				job.ComponentA = animHandle;
				job.ComponentB = rotation;
				job.ComponentC = speed;
				job.Start = 0;
				job.End = count;

				workHandles.Add( WorkerManager.AddWorkerCmd( job ) );
			}

			// has upward velocity but no speed
			var w3 = 0;
			var query3 = Manager.Query( _query3 );
			for( int i = 0 ; i != query3.Chunks.Count ; ++i )
			{
				var chunk = query3.Chunks[i];
				var count = chunk.Entities.Count;
				if( count == 0 )
					continue;

				var rotation = chunk.Get<Rotation>( _query[2] );
				var upwardVelocity = chunk.Get<UpwardVelocity>( _query[3] );

				var job = _work3[w3++];
				job.ComponentA = rotation;
				job.ComponentB = upwardVelocity;
				job.Start = 0;
				job.End = count;

				workHandles.Add( WorkerManager.AddWorkerCmd( job ) );
			}
		}

		#endregion

		#region Local

		private IndependentWork<AnimHandle, Rotation, UpwardVelocity, Speed>[] _work;
		private IndependentWork<AnimHandle, Rotation, Speed>[] _work2;
		private IndependentWork<Rotation, UpwardVelocity>[] _work3;

		private ComponentType[] _query = new[] {
						( ComponentType )typeof( AnimHandle ),
						( ComponentType )typeof( RotateWithGravity ),
						( ComponentType )typeof( Rotation ),
						( ComponentType )typeof( UpwardVelocity ),
						( ComponentType )typeof( Speed ),
				};

		private ComponentType[] _query2 = new[] {
						( ComponentType )typeof( AnimHandle ),
						( ComponentType )typeof( RotateWithGravity ),
						( ComponentType )typeof( Rotation ),
						ComponentType.Exclude<UpwardVelocity>(),
						( ComponentType )typeof( Speed ),
				};

		private ComponentType[] _query3 = new[] {
						( ComponentType )typeof( AnimHandle ),
						( ComponentType )typeof( RotateWithGravity ),
						( ComponentType )typeof( Rotation ),
						( ComponentType )typeof( UpwardVelocity ),
						ComponentType.Exclude<Speed>(),
				};

		#endregion
	}
}
