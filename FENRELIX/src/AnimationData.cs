using System;
using System.Collections.Generic;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Valvanix.DataDef.AnimationDataDef;

namespace FENRELIX
{
    /// <summary>
    /// One animation entry of the game data: its AnimationDataDef with the zero values that mean
    /// "not set" turned into their defaults (scale 1, opaque white), and the names of its frame
    /// textures: FilePath for a single frame, FilePath0001 .. FilePathNNNN for NumFrames frames,
    /// or the slides' files for a slide animation.
    /// </summary>
    public class AnimationData : GameData
    {
        /// <summary>
        /// The data of animations made straight from a texture path.
        /// </summary>
        public static readonly AnimationData DatalessDefault = new AnimationData("Dataless", new AnimationDataDef { Type = AnimationType.Dataless });

        public readonly AnimationDataDef Def;

        public AnimationData(string name, AnimationDataDef def)
        {
            Name = name;
            if (def.Scale == 0f) def.Scale = 1f;
            if (def.ScaleX == 0f) def.ScaleX = 1f;
            if (def.ScaleY == 0f) def.ScaleY = 1f;
            if (def.PostRotateScaleX == 0f) def.PostRotateScaleX = 1f;
            if (def.PostRotateScaleY == 0f) def.PostRotateScaleY = 1f;
            if (def.Alpha == 0f) def.Alpha = 1f;
            if (def.Color == default(Color)) def.Color = Color.White;
            Def = def;
            // Ambient alone sets a material; diffuse and directionality keep the defaults.
            Material = def.Ambient > 0f ? new Material(def.Ambient, Material.Default.Diffuse, Material.Default.Directionality) : null;
        }

        public Material Material { get; private set; }
        public string FilePath => Def.FilePath;
        public string ChildAnimation => Def.ChildAnimation;
        public SoundCue Sound => Def.Sound;
        public SortMode SortMode => Def.SortMode;
        public bool AddColor => Def.AddColor;
        public bool AllowRestart => Def.AllowRestart;
        public bool DieWithOwner => Def.DieWithOwner;
        public bool DieOnTouchdown => Def.DieOnTouchdown;
        public bool Loop => Def.Loop;
        public bool OverlayVfx => Def.OverlayVfx;
        public bool OwnerHasNoCollision => Def.OwnerHasNoCollision;
        public bool OwnerApplyGroundFriction => Def.OwnerApplyGroundFriction;
        public bool DisableOwnerPass => Def.DisableOwnerPass;
        public bool ScreenScaling => Def.ScreenScaling;
        public IsometricSkewType IsometricSkew => Def.IsometricSkew;
        public FromOwnerBehavior AngleFromOwner => Def.AngleFromOwner;
        public float PostRotateScaleX => Def.PostRotateScaleX;
        public float PostRotateScaleY => Def.PostRotateScaleY;
        public float ScaleRadius => Def.ScaleRadius;
        public float ScaleLength => Def.ScaleLength;
        public float StartScale => Def.StartScale;
        public float EndScale => Def.EndScale;
        public string ChainTo => Def.ChainTo;
        public string VisualFx => Def.VisualFx;
        public List<SlideData> Slides => Def.Slides;

        public int FrameCount => Slides != null && Slides.Count > 0 ? Slides.Count : Math.Max(1, Def.NumFrames);

        /// <summary>
        /// The texture of frame number frame, counted from 1.
        /// </summary>
        public string getFrameName(int frame)
        {
            if (Slides != null && Slides.Count > 0)
            {
                return Slides[Math.Max(0, Math.Min(frame - 1, Slides.Count - 1))].FilePath;
            }
            return Def.NumFrames > 1 ? Def.FilePath + frame.ToString("D4") : Def.FilePath;
        }

        /// <summary>
        /// Length of all slides in frames (each at least one).
        /// </summary>
        public int SlideFrames
        {
            get
            {
                int frames = 0;
                foreach (SlideData slide in Slides) frames += Math.Max(1, slide.DurationFrames);
                return frames;
            }
        }

        /// <summary>
        /// The slide shown at fraction 0..1 of the run, as slide index plus the part of it done.
        /// </summary>
        public float GetSlideAt(float fraction)
        {
            float t = fraction * SlideFrames;
            for (int i = 0; i < Slides.Count; i++)
            {
                int length = Math.Max(1, Slides[i].DurationFrames);
                if (t < length) return i + t / length;
                t -= length;
            }
            return Slides.Count - 0.001f;
        }

        /// <summary>
        /// The frame textures and the animations this one starts.
        /// </summary>
        public override void GetResources(Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited)
        {
            if (!visited.Add(this)) return;
            for (int frame = 1; frame <= FrameCount; frame++)
            {
                string texture = GameDataManager.GetTextureName(getFrameName(frame));
                if (texture != null && !resources.ContainsKey(texture)) resources[texture] = new TextureResource(texture);
            }
            foreach (string other in new[] { Def.ChildAnimation, Def.VisualFx, Def.CreateAnimation, Def.CreateAnimationOnEnd, Def.ChainTo })
            {
                if (!string.IsNullOrEmpty(other)) GameDataManager.GetResources(GameDataType.Animation, other, resources, visited);
            }
        }
    }
}
