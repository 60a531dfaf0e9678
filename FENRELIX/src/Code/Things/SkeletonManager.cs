/*
 * Shared holder for Spine skeleton creation: Initialize must run once before Instance is read.
 * Create loads skeleton data by name and caches one AnimationStateData per name, so later
 * skeletons of that name share it until Reset empties the cache. CreateEditorTexture prepares a
 * skeleton posed at the origin of its bounds and queues it with a render texture of that size, and
 * RenderEditorTextures draws every queued skeleton into its texture and then empties the queue, so
 * each queued texture is drawn once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Spine;

namespace FENRELIX.Code.Things
{
	public sealed class SkeletonManager
	{
		public static void Initialize(GameAssetManager assman)
		{
			// Each call replaces the previous instance, and with it the state-data cache and the
			// editor texture queue.
			Instance = new SkeletonManager(assman);
		}
        
		public static SkeletonManager Instance { get; private set; }

		public const string MissingSkeletonName = "_Missing";

		private readonly GameAssetManager _assman;
		private readonly Dictionary<string, AnimationStateData> _stateData = new Dictionary<string, AnimationStateData>();
		private readonly List<SkeletonTexture> _skeletonTextures = new List<SkeletonTexture>();

		private SkeletonManager(GameAssetManager assman)
		{
			_assman = assman;
		}

		public void Create(string skeletonName, out Skeleton skeleton, out AnimationState animationState)
		{
			var skeletonData = _assman.Load<SkeletonData>(skeletonName);
			Assert.That(skeletonData != null, "Unable to load skeleton {0}", skeletonName);
			// A failed load does not throw: after logging, an empty SkeletonData named
			// MissingSkeletonName is used so both out values are still set.
			if (skeletonData == null)
			{
				Log.Error("Unable to load skeleton {0}", skeletonName);
				skeletonData = new SkeletonData { Name = MissingSkeletonName };
			}
			// FlipY is on for game use; CreateEditorTexture turns it off again for its own
			// rendering.
			skeleton = new Skeleton(skeletonData) {FlipY = true};
			AnimationStateData stateData;
			// The cache is keyed by skeleton name, so state data built from the fallback data
			// after a failed load stays cached under that name until Reset.
			if (!_stateData.TryGetValue(skeletonName, out stateData))
			{
				stateData = new AnimationStateData(skeletonData);
				_stateData[skeletonName] = stateData;
			}
			animationState = new AnimationState(stateData);
		}

		public void Reset()
		{
			_stateData.Clear();
		}


		public TextureHandle CreateEditorTexture(string skeleton, Microsoft.Xna.Framework.Graphics.SurfaceFormat format = SurfaceFormat.Color, float scale = 1f)
		{
			// An animation texture already known to AssetManager is returned as is, and nothing is
			// queued.
			var ret = AssetManager.TryGetAnimationTexture(skeleton);
			if (!ret.IsNull) return ret;
			var tex = new SkeletonTexture();
			Create(skeleton, out tex.Skeleton, out tex.State);
			tex.State.Apply(tex.Skeleton);
			tex.Skeleton.FlipY = false;
			tex.Skeleton.ScaleX = scale;
			tex.Skeleton.ScaleY = scale;
			tex.Skeleton.UpdateWorldTransform();
			tex.Bounds = new SkeletonBounds();
			tex.Bounds.Update(tex.Skeleton, true);
			// Shifting by the negated minimum bounds moves the skeleton's bounding box to start at
			// (0,0): with MinX -20 and MinY -5, X becomes 20 and Y becomes 5, and a 40-wide bounds
			// gives a 40-pixel-wide texture.
			tex.Skeleton.X = -tex.Bounds.MinX;
			tex.Skeleton.Y = -tex.Bounds.MinY;
			// The render target is assigned after queuing; RenderEditorTextures reads it only when
			// it runs later.
			_skeletonTextures.Add(tex);
			tex.RenderTarget = AssetManager.CreateRenderTexture(skeleton, (int)tex.Bounds.Width, (int)tex.Bounds.Height, format);
			return tex.RenderTarget;
		}

		public void RenderEditorTextures(SpriteBatch spriteBatch)
		{
			foreach (var tex in _skeletonTextures)
			{
				// Each queued texture gets its own pass: target set, cleared to transparent, drawn
				// with the unlit effect, then ended.
				DrawManager.SetRenderTarget(tex.RenderTarget.Texture as RenderTarget2D);
				DrawManager.Clear(Microsoft.Xna.Framework.Color.Transparent);
				DrawManager.Begin(spriteBatch, null, null, null, null, DrawManager.s_unlitEffect);

				Skeleton skeleton = tex.Skeleton;
				ExposedList<Slot> drawOrder = skeleton.DrawOrder;
				float skeletonR = skeleton.R, skeletonG = skeleton.G, skeletonB = skeleton.B, skeletonA = skeleton.A;
				// Slots are visited in draw order so later slots cover earlier ones; slots holding
				// neither a region nor a mesh attachment are skipped.
				for (int i = 0, n = drawOrder.Count; i < n; ++i)
				{
					Slot slot = drawOrder.Items[i];
					if (slot.Attachment as RegionAttachment is RegionAttachment regionAttachment)
					{
						// The color is the product of the skeleton, slot and attachment channels,
						// so a slot alpha of 0.5 halves the attachment's opacity.
						var finalColor = new Microsoft.Xna.Framework.Color(
							skeletonR * slot.R * regionAttachment.R,
							skeletonG * slot.G * regionAttachment.G,
							skeletonB * slot.B * regionAttachment.B,
							skeletonA * slot.A * regionAttachment.A
						);
						// Sixteen floats: the first eight are the four corner positions in world
						// space, and the region's eight UV values are copied in after them
						// starting at index 8.
						var verts = new float[16];
						regionAttachment.ComputeWorldVertices(slot.Bone, verts);
						Array.Copy(regionAttachment.UVs, 0, verts, 8, 8);

						AtlasRegion region = regionAttachment.RendererObject as AtlasRegion;
						Drawable drawable;
						DrawManager.getDrawable(out drawable);
						drawable.Data = verts;
						drawable.Color = finalColor;
						drawable.Texture = (TextureHandle)region.page.rendererObject;
						drawable.ScaleVector = Microsoft.Xna.Framework.Vector2.One;
						drawable.ScreenSpace = true;
						drawable.Origin = Vector2.Zero;
						DrawManager.Draw(spriteBatch, ref drawable);
					}
					else if (slot.Attachment as MeshAttachment is MeshAttachment meshAttachment)
					{
						// Mesh attachments pass their world vertices, triangle indices and UVs as
						// copied arrays in a MeshData instead of a fixed quad.
						var numFloats = meshAttachment.WorldVerticesLength;
						// Get vertex positions.
						var meshData = new MeshData();
						meshData.Vertices = new float[numFloats];
						meshAttachment.ComputeWorldVertices(slot, meshData.Vertices);

						// Get vertex triangle indices.
						var numIndices = meshAttachment.Triangles.Length;
						meshData.Triangles = new int[numIndices];
						Array.Copy(meshAttachment.Triangles, meshData.Triangles, numIndices);

						// Get vertex UVs.
						var numUVs = meshAttachment.UVs.Length;
						meshData.UVs = new float[numUVs];
						Array.Copy(meshAttachment.UVs, meshData.UVs, numUVs);

						var region = meshAttachment.RendererObject as AtlasRegion;

						var color = new Microsoft.Xna.Framework.Color(
							skeletonR * slot.R * meshAttachment.R,
							skeletonG * slot.G * meshAttachment.G,
							skeletonB * slot.B * meshAttachment.B,
							skeletonA * slot.A * meshAttachment.A);

						Drawable drawable;
						DrawManager.getDrawable(out drawable);
						drawable.Data = meshData;
						drawable.Color = color;
						drawable.Texture = (TextureHandle)region.page.rendererObject;
						drawable.ScaleVector = Microsoft.Xna.Framework.Vector2.One;
						drawable.ScreenSpace = true;
						drawable.Origin = Vector2.Zero;
						DrawManager.Draw(spriteBatch, ref drawable);
					}
				}
				DrawManager.End();
			}
			// The queue is cleared after drawing, so a later call draws only textures created
			// since this one.
			_skeletonTextures.Clear();
		}


		/// <summary>
		/// Per-queued-texture state: the posed skeleton, its animation state, its bounds and the
		/// render target it is drawn into.
		/// </summary>
		internal class SkeletonTexture
		{
			public Skeleton Skeleton;
			public AnimationState State;
			public SkeletonBounds Bounds;
			public TextureHandle RenderTarget;
		}
	}
}
