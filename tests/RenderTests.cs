using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using FENRELIX;
using FENRELIX.Code.Platform;
using FENRELIX.Code.Things;
using Game.Windows;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OpenTK.Graphics.OpenGL;
using SDL2;
using Valvanix.DataDef.AnimationDataDef;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
	[Collection("Engine statics")]
	public class RenderTests : IDisposable
	{
		/// <summary>
		/// An IPlatformRenderer with no device: textures are plain Texture2D objects (an image
		/// stream gives one of the image's size), effects are left unbuilt, other calls do nothing.
		/// </summary>
		private sealed class NoDeviceRenderer : RealProxy
		{
			private static int s_nextId = 1000;

			public NoDeviceRenderer() : base(typeof(IPlatformRenderer)) { }

			public override IMessage Invoke(IMessage msg)
			{
				var call = (IMethodCallMessage)msg;
				var method = (System.Reflection.MethodInfo)call.MethodBase;
				object ret = null;
				if (method.Name == "CreateTexture2D" && call.Args[0] is Stream stream)
				{
					using (var image = new System.Drawing.Bitmap(stream))
						ret = new Texture2D(image.Width, image.Height, SurfaceFormat.Color) { Id = ++s_nextId };
				}
				else if (method.Name == "CreateTexture2D")
				{
					ret = new Texture2D((int)call.Args[0], (int)call.Args[1], (SurfaceFormat)call.Args[2]) { Id = ++s_nextId };
				}
				else if (method.Name == "CreateEffect")
				{
					// Unbuilt, with the shaders' uniforms as parameters that take their values and do nothing.
					var effect = new OpenGLEffect();
					string code = System.Text.Encoding.UTF8.GetString((byte[])call.Args[0]);
					foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(code, @"uniform\s+\w+\s+(\w+)\s*(?:\[\s*(\d+)\s*\])?"))
						effect.Parameters[m.Groups[1].Value] = (IPlatformEffectParameter)new NoDeviceParameter(m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0).GetTransparentProxy();
					ret = effect;
				}
				else if (method.ReturnType.IsValueType && method.ReturnType != typeof(void))
				{
					ret = Activator.CreateInstance(method.ReturnType);
				}
				return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
			}
		}

		private sealed class NoDeviceParameter : RealProxy
		{
			private readonly int _arrayCount;

			public NoDeviceParameter(int arrayCount) : base(typeof(IPlatformEffectParameter)) { _arrayCount = arrayCount; }

			public override IMessage Invoke(IMessage msg)
			{
				var call = (IMethodCallMessage)msg;
				return new ReturnMessage(call.MethodName == "get_ArrayCount" ? (object)_arrayCount : null, null, 0, call.LogicalCallContext, call);
			}
		}

		internal static IPlatformRenderer NoDevice()
		{
			return (IPlatformRenderer)new NoDeviceRenderer().GetTransparentProxy();
		}

		/// <summary>
		/// The render thread's batch: End keeps what each flush would have drawn instead of
		/// drawing it.
		/// </summary>
		private sealed class RecordingBatch : SpriteBatch
		{
			public readonly List<List<(int Texture, Vector2 Center, Vector2 UvTopLeft, Vector2 UvBottomRight)>> Flushed =
				new List<List<(int, Vector2, Vector2, Vector2)>>();

			public RecordingBatch(GraphicsDevice device) : base(device) { }

			public override void End(bool clearEffect = true)
			{
				if (Meshes.Count > 0)
				{
					Flushed.Add(Meshes.Select(m => (m.TextureID, m.Center, m.Vertices[0].TextureCoordinate, m.Vertices[3].TextureCoordinate)).ToList());
					Meshes.Clear();
				}
			}
		}

		private readonly string _content = Path.Combine(Path.GetTempPath(), "render-" + Guid.NewGuid().ToString("N"));
		private readonly IPlatformRenderer _renderer = Renderer.Instance;
		private readonly RecordingBatch _batch;

		public RenderTests()
		{
			Renderer.Instance = NoDevice();
			Directory.CreateDirectory(Path.Combine(_content, "Textures", "RenderTest"));
			AssetManager.Initialize(new GameAssetManager(_content));
			var device = new GraphicsDevice(new PresentationParameters { BackBufferWidth = 800, BackBufferHeight = 600 });
			_batch = new RecordingBatch(device);
			DrawManager.Initialize(device, _batch);
			// Drop whatever an earlier test left in the frames.
			DrawManager.EndDraw();
			RenderCommands.EndWrite();
			if (RenderCommands.BeginRead(0)) RenderCommands.EndRead();
		}

		public void Dispose()
		{
			AssetManager.Initialize(null);
			Renderer.Instance = _renderer;
			Directory.Delete(_content, true);
		}

		private void WriteImage(string name, int width, int height)
		{
			using (var image = new System.Drawing.Bitmap(width, height))
				image.Save(Path.Combine(_content, "Textures", "RenderTest", name + ".png"), System.Drawing.Imaging.ImageFormat.Png);
		}

		/// <summary>
		/// Publishes the recorded frame and replays it as the render thread does.
		/// </summary>
		private void Replay()
		{
			DrawManager.EndDraw();
			RenderCommands.EndWrite();
			Assert.True(RenderCommands.BeginRead(0));
			RenderCommands.Execute();
			RenderCommands.EndRead();
		}

		[Fact]
		public void TexturesLoadOnceByCleanNameWithTheirSiblingAndReloadInPlace()
		{
			WriteImage("rock", 4, 2);
			WriteImage("rock_normal", 4, 2);
			TextureHandle rock = AssetManager.GetTexture("Content/Textures/RenderTest/rock.png");
			Assert.Equal(rock, AssetManager.GetTexture("renderTEST\\Rock"));
			Assert.Equal(new Point(4, 2), new Point(rock.Width, rock.Height));
			Assert.Equal(SiblingTextureType.Normal, rock.Sibling.Type);
			Assert.Equal("RenderTest\\rock_normal", rock.Sibling.ToString());
			Assert.Equal(TextureHandle.NULL, AssetManager.GetTexture(""));

			// A missing file is a blank placeholder, not a null handle.
			TextureHandle missing = AssetManager.GetTexture("RenderTest/none", null, false);
			Assert.False(missing.IsNull);
			Assert.Equal(new Point(1, 1), new Point(missing.Width, missing.Height));

			// A changed file reloads under the handle already given out.
			WriteImage("rock", 8, 8);
			AssetManager.InvalidateTexture("RenderTest\\rock");
			Assert.Equal(new Point(8, 8), new Point(rock.Width, rock.Height));
		}

		[Fact]
		public void RecordedFrameReplaysAtlasRegionsInOrderAndOnlyTheNewestFrameIsDrawn()
		{
			// A 64x32 page whose region 16,8 32x16 holds an image authored at twice that size.
			var page = new Texture2D(64, 32, SurfaceFormat.Color) { Id = 77 };
			TextureHandle image = TextureHandleManager.Add(new TextureAtlasEntry
			{
				Name = "RenderTest\\atlased", Texture = page, Rect = new Rectangle(16, 8, 32, 16), ScaleRatio = new Vector2(2, 2),
			});
			TextureHandle found;
			Assert.True(TextureHandleManager.TryFind("rendertest\\ATLASED", out found));
			Assert.Equal(image, found);

			Drawable drawable = Drawable.Default;
			drawable.Texture = image;
			drawable.Location = new Vector2(100, 50);
			DrawManager.Begin(null);
			DrawManager.Draw(null, ref drawable);
			DrawManager.End();
			DrawManager.EndDraw();
			RenderCommands.EndWrite();

			// The render thread was too slow: the newer frame replaces this one.
			DrawManager.Begin(null);
			DrawManager.Draw(null, ref drawable);
			drawable.SourceRectangle = new Rectangle(0, 0, 32, 16);
			DrawManager.Draw(null, ref drawable);
			DrawManager.DrawRectangle(new RectangleF(0, 0, 10, 10), Color.Red);
			Replay();

			var draws = Assert.Single(_batch.Flushed);
			Assert.Equal(new[] { 77, 77, AssetManager.GetBlankTexture().Texture.Id }, draws.Select(d => d.Texture));
			// The whole region, then the authored top-left quarter of it.
			Assert.Equal(new Vector2(0.25f, 0.25f), draws[0].UvTopLeft);
			Assert.Equal(new Vector2(0.75f, 0.75f), draws[0].UvBottomRight);
			Assert.Equal(new Vector2(0.25f, 0.25f), draws[1].UvTopLeft);
			Assert.Equal(new Vector2(0.5f, 0.5f), draws[1].UvBottomRight);
			Assert.False(RenderCommands.BeginRead(0));
		}

		[Fact]
		public void WorldEffectsRunOnTheEntitySystemsAndEndWithTheirEntity()
		{
			Directory.SetCurrentDirectory(NetworkTests.Root());
			PlatformFile.Initialize(new WindowsFile());
			GameDataManager.ReadGameData();
			AnimationManager.Initialize(16);
			Animation spark = AnimationManager.World.Create("HitSpark", Vector2.Zero);
			Entity entity = spark.Entity;
			Assert.True(EntityManager.IsAliveStatic(entity));
			// A 0.15 s effect: the systems count its time and fraction, the cache hands them back.
			AnimationManager.World.Update(0.1f);
			Assert.Equal(0.05f, spark.TimeRemaining, 3);
			Assert.Equal(2f / 3f, spark.Fraction, 3);
			AnimationManager.World.Update(0.1f);
			Assert.False(EntityManager.IsAliveStatic(entity));
		}

		[Fact]
		public void GroundOfALoadedMapDrawsAsItsTextureInItsTint()
		{
			// The game's GL renderer on a hidden SDL window's context, current on this thread.
			SDL.SDL_Init(SDL.SDL_INIT_VIDEO);
			IntPtr window = SDL.SDL_CreateWindow("RenderTests", 0, 0, 1024, 576, SDL.SDL_WindowFlags.SDL_WINDOW_OPENGL | SDL.SDL_WindowFlags.SDL_WINDOW_HIDDEN);
			IntPtr context = SDL.SDL_GL_CreateContext(window);
			OpenGLHelper.InitGL(context, SDL.SDL_GL_GetProcAddress, SDL.SDL_GL_GetCurrentContext);
			OpenGLThreadHelper.Init();
			var renderer = new OpenGLRenderer();
			Assert.True(renderer.Initialize());
			Engine.Start(renderer);
			try
			{
				Engine.LoadMap("Campaign");
				World.BeginWorld();
				World.start();
				// The second frame draws the world again after the first one's copy to the window.
				for (int frame = 0; frame < 2; frame++)
				{
					App.Instance.UpdateAndDraw(1 / 60f);
					Assert.True(RenderCommands.BeginRead(0));
					App.Instance.RenderFrame();
					RenderCommands.EndRead();
				}
				var pixels = new byte[1024 * 576 * 4];
				GL.BindTexture(TextureTarget.Texture2D, App.GetScreenManager().BackgroundTexture.Texture.Id);
				GL.GetTexImage(TextureTarget.Texture2D, 0, OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, pixels);
				// The strip left of every rock and unit: each pixel is a grey of the ground texture
				// times the ground's tint, give or take 2.
				Color tint = GameDataManager.GetColor("GroundGreen");
				int low = 255, high = 0;
				using (var ground = new System.Drawing.Bitmap(Path.Combine("Content", "Textures", "Terrain", "Ground.png")))
				{
					for (int i = 0; i < ground.Width * ground.Height; i++)
					{
						int grey = ground.GetPixel(i % ground.Width, i / ground.Width).G;
						low = Math.Min(low, grey);
						high = Math.Max(high, grey);
					}
				}
				int[] channels = { tint.R, tint.G, tint.B };
				var wrong = Enumerable.Range(0, 200 * 576).Select(i => (i / 200 * 1024 + i % 200) * 4)
					.Where(at => Enumerable.Range(0, 3).Any(c => pixels[at + c] < low * channels[c] / 255 - 2 || pixels[at + c] > high * channels[c] / 255 + 2))
					.Select(at => $"{at / 4 % 1024},{at / 4 / 1024}: {pixels[at]} {pixels[at + 1]} {pixels[at + 2]}");
				Assert.Empty(wrong.Take(1));
			}
			finally
			{
				Engine.Stop();
				// As the render thread ends: GL work of resources finalized later runs where it is.
				renderer.Shutdown();
				OpenGLThreadHelper.Shutdown();
				SDL.SDL_GL_DeleteContext(context);
			}
		}

	}
}
