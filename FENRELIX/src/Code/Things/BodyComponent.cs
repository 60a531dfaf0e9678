/*
 * Holds a thing's draw transform and tint. Base values such as angle, scale, scale vector,
 * squash-stretch, color, flips, ambient and mesh type are set directly. Up to eight optional
 * TransitionHelper animations add modifier values on top of them. The Adjust methods create or
 * retarget a helper in one of the transition fields and add it to an active set. Update advances
 * every active helper by time and drops the finished ones, while SetFractions drives them by
 * fraction instead. The modifier properties read each helper's current value and fall back to
 * neutral values when no helper exists, and flipping also reshapes the owner's polygons to match
 * the sprite.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Parameters for one animated change. Start and PhaseOffset are used only when the channel has
    /// no helper yet; a running helper is retargeted with Target and Duration alone, while the
    /// easing, smoothing and ping-pong flags are reapplied on every call.
    /// </summary>
    public struct AdjustArgs
    {
        public float Target;
        public float Start;
        public float Duration;
        public bool SmoothStep;
        public float EaseIn;
        public float EaseOut;
        public bool PingPong;
        public float PhaseOffset;
        public AdjustArgs(float target, float duration, bool smoothStep = false, float easeIn = 0, float easeOut = 0, float startValue = 0, bool pingPong = false, float phaseOffset = 0)
        {
            Target = target;
            Duration = duration;
            SmoothStep = smoothStep;
            EaseIn = easeIn;
            EaseOut = easeOut;
            Start = startValue;
            PingPong = pingPong;
            PhaseOffset = phaseOffset;
        }
    }

    public class BodyComponent : ThingComponent
    {
        public TransitionHelper AngleTransition;
        public TransitionHelper ScaleTransition;
        public TransitionHelper ScaleXTransition;
        public TransitionHelper ScaleYTransition;
        public TransitionHelper RedTransition;
        public TransitionHelper GreenTransition;
        public TransitionHelper BlueTransition;
        public TransitionHelper AlphaTransition;
        /// <summary>
        /// A HashSet, so adjusting a channel that is already animating does not enqueue its helper
        /// twice. A finished helper leaves this set but stays in its field, so its modifier is
        /// still read afterwards.
        /// </summary>
        private HashSet<TransitionHelper> _activeTransitions = new HashSet<TransitionHelper>();
        public float Angle { get; private set; }
        public float Scale { get; private set; }
        public Vector2 ScaleVector { get; private set; }
        public float SquashStretchScale { get; private set; }
        public float SquashStretchAngle { get; private set; }
        public Color BaseColor { get; set; }
        public Vector3 Hsv { get; set; }
        public SpriteEffects Flips { get; set; }
        public float Ambient { get; set; }
        public RenderMeshType MeshType { get; set; }

        /// <summary>
        /// Neutral fallbacks are 0 for angle and 1 for scales and color channels, so callers can
        /// add or multiply a modifier without checking whether a helper exists.
        /// </summary>
        public float AngleModifier { get { return AngleTransition?.CalcCurrentValue() ?? 0; } }
        public float ScaleModifier { get { return ScaleTransition?.CalcCurrentValue() ?? 1; } }
        public float ScaleXModifier { get { return ScaleXTransition?.CalcCurrentValue() ?? 1; } }
        public float ScaleYModifier { get { return ScaleYTransition?.CalcCurrentValue() ?? 1; } }
        public Color ColorModifier
        {
            get
            {
                // Channels are fractions in 0..1 passed to the float Color constructor; with only
                // an alpha helper at 0.5 the result is Color(1, 1, 1, 0.5).
                float r = RedTransition?.CalcCurrentValue() ?? 1;
                float g = GreenTransition?.CalcCurrentValue() ?? 1;
                float b = BlueTransition?.CalcCurrentValue() ?? 1;
                float a = AlphaTransition?.CalcCurrentValue() ?? 1;
                return new Color(r, g, b, a);
            }
        }

        public BodyComponent(Thing owner) : base(owner)
        {
        }

        /// <summary>
        /// Restores the values a fresh or reused body starts from, with a white color and Ambient
        /// at -1. The active set is emptied before the fields are cleared, and each field is passed
        /// by ref so Clear can replace the field itself.
        /// </summary>
        public override void Reset()
        {
            Angle = 0;
            Scale = 1;
            ScaleVector = Vector2.One;
            SquashStretchScale = 1;
            SquashStretchAngle = 0;
            BaseColor = Color.White;
            Hsv = Vector3.Zero;
            Flips = SpriteEffects.None;
            Ambient = -1;
            MeshType = RenderMeshType.Flat;
            _activeTransitions.Clear();
            TransitionHelper.Clear(ref AngleTransition);
            TransitionHelper.Clear(ref ScaleTransition);
            TransitionHelper.Clear(ref ScaleXTransition);
            TransitionHelper.Clear(ref ScaleYTransition);
            TransitionHelper.Clear(ref RedTransition);
            TransitionHelper.Clear(ref GreenTransition);
            TransitionHelper.Clear(ref BlueTransition);
            TransitionHelper.Clear(ref AlphaTransition);
        }

        /// <summary>
        /// Copies the base values only; the other body's transitions are not taken, so this body
        /// keeps its own helpers and active set.
        /// </summary>
        public void Copy(BodyComponent otherBody)
        {
            Angle = otherBody.Angle;
            Scale = otherBody.Scale;
            ScaleVector = otherBody.ScaleVector;
            BaseColor = otherBody.BaseColor;
            SquashStretchScale = otherBody.SquashStretchScale;
            SquashStretchAngle = otherBody.SquashStretchAngle;
            Flips = otherBody.Flips;
            Ambient = otherBody.Ambient;
            MeshType = otherBody.MeshType;
        }

        /// <summary>
        /// Picks the finished helpers, which Update removes after its loop because removing from
        /// the HashSet while enumerating it throws InvalidOperationException.
        /// </summary>
        private static readonly Predicate<TransitionHelper> s_isDone = helper => helper.IsDone();
        /// <summary>
        /// Every active helper is advanced by the same elapsed time, including ones that finish
        /// during this call; those are then dropped in a single pass.
        /// </summary>
        public void Update(float elapsedSeconds)
        {
            foreach (TransitionHelper helper in _activeTransitions)
            {
                helper.Update(elapsedSeconds);
            }
            // Bodies are updated on the load workers too, so the finished ones go without a shared list.
            _activeTransitions.RemoveWhere(s_isDone);
        }
        /// <summary>
        /// Pushes the same fraction into every active helper instead of advancing by time. Nothing
        /// is removed here, so finished helpers stay in the set until the next Update.
        /// </summary>
        public void SetFractions(float fraction)
        {
            foreach (TransitionHelper helper in _activeTransitions)
            {
                helper.SetFraction(fraction);
            }
        }

        public void SetAngle(float angle)
        {
            // Angle is stored only after Functions.ClampAngle, so AddAngle results are normalized
            // the same way.
            Angle = Functions.ClampAngle(angle);
        }

        public void AddAngle(float addAngle)
        {
            // A zero step returns early and leaves Angle untouched rather than clamping it again.
            if (addAngle == 0)
            {
                return;
            }

            float newAngle = Angle + addAngle;
            SetAngle(newAngle);
        }

        /// <summary>
        /// The helper parameter is the transition field itself, passed by ref. A first call creates
        /// a helper from Start toward Target and stores it in the field; later calls retarget the
        /// existing helper from where it is and ignore Start and PhaseOffset. The flags are
        /// overwritten each time, so the latest call wins.
        /// </summary>
        private void Adjust(ref TransitionHelper helper, ref AdjustArgs args)
        {
            if (helper == null)
            {
                helper = TransitionHelper.Create(args.Start, args.Target, args.Duration, args.PhaseOffset);
            }
            else
            {
                helper.SetNewTarget(args.Target, args.Duration);
            }
            helper.SmoothStep = args.SmoothStep;
            helper.EaseIn = args.EaseIn;
            helper.EaseOut = args.EaseOut;
            helper.PingPong = args.PingPong;
            // Adding a helper that is already active leaves the set unchanged.
            _activeTransitions.Add(helper);
        }

        public void AdjustAngle(ref AdjustArgs args)
        {
            // args is passed by ref, so the caller's struct also ends up holding the clamped
            // target.
            args.Target = Functions.ClampAngle(args.Target);
            Adjust(ref AngleTransition, ref args);
        }

        public void SetScale(float scale)
        {
            Scale = scale;
        }

        public void SetScaleVector(float scaleX, float scaleY)
        {
            SetScaleVector(new Vector2(scaleX, scaleY));
        }

        public void SetScaleVector(Vector2 scaleVector)
        {
            ScaleVector = scaleVector;
        }

        public void SetScaleX(float scaleX)
        {
            // Keeps the current Y component and replaces only X.
            SetScaleVector(scaleX, ScaleVector.Y);
        }

        public void SetScaleY( float scaleY)
        {
            SetScaleVector(ScaleVector.X, scaleY);
        }

        public void MultiplyScaleVector(Vector2 scaleVectorMultiply)
        {
            // This is a component-wise product: (2, 1) times (0.5, 3) gives (1, 3).
            Vector2 newScaleVector = ScaleVector * scaleVectorMultiply;
            SetScaleVector(newScaleVector);
        }

        public void AdjustScale(ref AdjustArgs adjustArgs)
        {
            Adjust(ref ScaleTransition, ref adjustArgs);
        }

        public void MultiplyScale(float scaleMultiply)
        {
            // This is a relative change: Scale 2 with multiplier 0.5 becomes 1.
            float newScaleVector = Scale * scaleMultiply;
            SetScale(newScaleVector);
        }

        public void AdjustScaleX(ref AdjustArgs adjustArgs)
        {
            Adjust(ref ScaleXTransition, ref adjustArgs);
        }

        public void AdjustScaleY(ref AdjustArgs adjustArgs)
        {
            Adjust(ref ScaleYTransition, ref adjustArgs);
        }

        public void SetColor(Color color)
        {
            BaseColor = color;
        }

        public void MultiplyColor(Color colorMultiplier)
        {
            Color newColor = Functions.MultiplyColors(BaseColor, colorMultiplier);
            BaseColor = newColor;
        }

        public void SetOpacity(float opacity)
        {
            Color newColor = Functions.setOpacity(BaseColor, opacity);
            BaseColor = newColor;
        }

        public void AdjustColor(Color target, ref AdjustArgs adjustArgs)
        {
            // The cast applies to the byte before the division, so this is float division: R = 128
            // gives about 0.502. One args struct is reused for all four channels, so they share
            // duration and easing, and on return the caller's Target holds the alpha fraction.
            adjustArgs.Target = (float) target.R / 255;
            Adjust(ref RedTransition, ref adjustArgs);
            adjustArgs.Target = (float) target.G / 255;
            Adjust(ref GreenTransition, ref adjustArgs);
            adjustArgs.Target = (float) target.B / 255;
            Adjust(ref BlueTransition, ref adjustArgs);
            adjustArgs.Target = (float) target.A / 255;
            Adjust(ref AlphaTransition, ref adjustArgs);
        }

        public void AdjustRGB(Color target, ref AdjustArgs adjustArgs)
        {
            // Same as AdjustColor, but leaves the alpha channel alone.
            adjustArgs.Target = (float) target.R / 255;
            Adjust(ref RedTransition, ref adjustArgs);
            adjustArgs.Target = (float) target.G / 255;
            Adjust(ref GreenTransition, ref adjustArgs);
            adjustArgs.Target = (float) target.B / 255;
            Adjust(ref BlueTransition, ref adjustArgs);
        }

        public void AdjustRed(ref AdjustArgs adjustArgs)
        {
            Adjust(ref RedTransition, ref adjustArgs);
        }

        public void AdjustGreen(ref AdjustArgs adjustArgs)
        {
            Adjust(ref GreenTransition, ref adjustArgs);
        }

        public void AdjustBlue(ref AdjustArgs adjustArgs)
        {
            Adjust(ref BlueTransition, ref adjustArgs);
        }

        public void AdjustAlpha(ref AdjustArgs adjustArgs)
        {
            Adjust(ref AlphaTransition, ref adjustArgs);
        }

        public void SetSquashStretchAngle(float angle)
        {
            SquashStretchAngle = angle;
        }

        public void SetSquashStretchScale(float scale)
        {
            SquashStretchScale = scale;
        }

        public void SetAmbient(float ambient)
        {
            Ambient = ambient;
        }

        public void SetMeshType(RenderMeshType meshType)
        {
            MeshType = meshType;
        }

        public void SetSpriteEffects(SpriteEffects spriteEffects)
        {
            Flips = spriteEffects;
            // Only the owner's sort score is refreshed; unlike the Flip methods, the geometry is
            // left as it was.
            Owner?.MarkSortScoreChanged();
        }

        /// <summary>
        /// Object's sprite will be flipped horizontally.
        /// This also MUTATES THE BASE GEOMETRY.
        /// </summary>
        public void FlipHorizontally()
        {
            // XOR toggles the flag, so two calls restore the original state. The owner is then
            // asked to set its geometry up again.
            Flips ^= SpriteEffects.FlipHorizontally;
            Owner?.SetupGeometry();
        }

        /// <summary>
        /// Object's sprite will be flipped vertically.
        /// This also MUTATES THE BASE GEOMETRY.
        /// </summary>
        public void FlipVertically()
        {
            // Here the existing polygons are mirrored in place around the owner's location rather
            // than set up again, for both the body geometry and the occluder's. The sort score is
            // then marked changed.
            Flips ^= SpriteEffects.FlipVertically;

            if (Owner != null)
            {
                if (Owner.Geometry != null)
                {
                    Owner.Geometry.FlipVertical(Owner.Location);
                }

                if (Owner.Occluder != null &&
                    Owner.Occluder.Geometry != null)
                {
                    Owner.Occluder.Geometry.FlipVertical(Owner.Location);
                }

                Owner.MarkSortScoreChanged();
            }
        }

        public bool IsFlippedHorizontally()
        {
            return Flips.HasFlag(SpriteEffects.FlipHorizontally);
        }

        public bool IsFlippedVertically()
        {
            return Flips.HasFlag(SpriteEffects.FlipVertically);
        }
    }
}
