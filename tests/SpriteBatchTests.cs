/*
 * Checks how SpriteBatchBase queues meshes and when it flushes them, using a subclass whose End
 * stores each flushed mesh list instead of drawing it. Each test builds a batch on an 800x600
 * device and issues Draw calls. It then reads the pending meshes through Queued and the flushed
 * ones through Flushed. The last test also carries vertices through the camera matrix that Begin
 * sets, to compare the mesh types.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests
{
	public class SpriteBatchTests
	{
		/// <summary>
		/// SpriteBatchBase with an End that keeps the flushed meshes instead of drawing them.
		/// </summary>
		private sealed class RecordingBatch : SpriteBatchBase
		{
			/// <summary>
			/// One entry per End call that found meshes waiting, each a copy taken before the
			/// pending list is cleared.
			/// </summary>
			public readonly List<List<RenderMesh>> Flushed = new List<List<RenderMesh>>();

			public RecordingBatch(GraphicsDevice device) : base(device)
			{
				MeshManager = new RenderMeshManager();
			}

			public List<RenderMesh> Queued { get { return Meshes; } }
			public Matrix Camera { get { return CamMatrix; } }

			public override void End(bool clearEffect = true)
			{
				// An End with nothing pending adds no entry, so Flushed counts only non-empty
				// flushes.
				if (Meshes.Count > 0)
				{
					Flushed.Add(new List<RenderMesh>(Meshes));
					Meshes.Clear();
				}
			}
		}

		private static RecordingBatch NewBatch()
		{
			var pp = new PresentationParameters { BackBufferWidth = 800, BackBufferHeight = 600 };
			return new RecordingBatch(new GraphicsDevice(pp));
		}

		private static Texture2D NewTexture(int id)
		{
			return new Texture2D(64, 32, SurfaceFormat.Color) { Id = id };
		}

		/// <summary>
		/// Clip-space X, Y of a render world position.
		/// </summary>
		private static Vector2 ToClip(Vector4 p, Matrix camera)
		{
			// Row four of the product is (X, Y, Z, 1) carried through the camera, so M41 and M42
			// are the transformed X and Y, with no perspective divide.
			Matrix r = Matrix.CreateTranslation(p.X, p.Y, p.Z) * camera;
			return new Vector2(r.M41, r.M42);
		}

		[Fact]
		public void DrawsQueueOneMeshEachInCallOrder()
		{
			RecordingBatch batch = NewBatch();
			batch.Draw(NewTexture(3), new Vector2(10, 20), Color.White);
			batch.Draw(NewTexture(4), new RectangleF(0, 0, 8, 8), Color.White);
			Assert.Equal(new[] { 3, 4 }, batch.Queued.ConvertAll(m => m.TextureID));
			// No End has run, so both meshes are still pending.
			Assert.Empty(batch.Flushed);
		}

		[Fact]
		public void SwitchingBetweenTextAndSpritesFlushesTheQueue()
		{
			RecordingBatch batch = NewBatch();
			Texture2D tex = NewTexture(1);
			batch.Draw(tex, Vector2.Zero, Color.White);
			batch.Draw(tex, Vector2.One, Color.White);
			batch.Draw(tex, Vector2.Zero, null, Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, RenderMeshType.SpriteQuad, false, 1f, isString: true);
			batch.Draw(tex, Vector2.One, null, Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, RenderMeshType.SpriteQuad, false, 1f, isString: true);
			// Flushed grows only in End, so this shows that switching to text ended the two sprite
			// meshes as one batch.
			Assert.Single(batch.Flushed);
			Assert.Equal(2, batch.Flushed[0].Count);
			Assert.Equal(2, batch.Queued.Count);
			Assert.True(batch.Queued.TrueForAll(m => m.IsString));
		}

		[Fact]
		public void MeshTypesLandOnTheSameScreenPoints()
		{
			RecordingBatch batch = NewBatch();
			batch.Begin(new Vector2(400, 300), 1f, Matrix.Identity);
			Texture2D tex = NewTexture(1);
			foreach (RenderMeshType type in new[] { RenderMeshType.Flat, RenderMeshType.Billboard, RenderMeshType.SpriteQuad })
			{
				batch.Draw(tex, new Vector2(400, 300), null, Color.White, 0f, new Vector2(0, 32), Vector2.One, SpriteEffects.None, type, false, 1f);
			}
			foreach (RenderMesh mesh in batch.Queued)
			{
				// The anchor (bottom-left) is the camera centre; the top-left is 32 pixels up.
				Vector2 bottomLeft = ToClip(mesh.Vertices[2].Position, batch.Camera);
				Vector2 topLeft = ToClip(mesh.Vertices[0].Position, batch.Camera);
				Assert.Equal(0f, bottomLeft.X, 4);
				Assert.Equal(0f, bottomLeft.Y, 4);
				// Clip space spans 2 units over the 600-pixel height, so 32 pixels is 32 * 2 / 600
				// ≈ 0.1067, compared to four decimal places.
				Assert.Equal(32f * 2f / 600f, topLeft.Y, 4);
			}
		}

	}
}
