using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using FENRELIX;
using BelbeVo;

namespace Valvanix.DataDef.AnimationDataDef
{
    /// <summary>
    /// Plain data record filled from game data files; the InheritData attribute names the
    /// InheritFrom key, so an entry can take its values from another entry.
    /// </summary>
    [InheritData("InheritFrom")]
    public struct AnimationDataDef
    {
        //What type of animation
        public AnimationType Type;

        public string FilePath;

        public float CreateChance;

        //This animation doesn't spawn unless the signalOrigin is not blocked by some block.
        public bool RequiresUnblocked;

        //Path to the animation data that corresponds to the frames of this animation
        //Will default to just the path of the image + ".dat"
        public string FrameDataFile;

        public int NumFrames;

        public int EditorFrame;

        //Regardless of the NumFrames, taking precedence.
        public float Duration;
        //NumFrames minus 1 if not 0, for the final frame.
        public int DurationFrames;
        public float RandomDurationMin;
        public float RandomDurationMax;

        //Speed that each time frame is processed in seconds elapsed.
        public float PlaySpeed;

        public float RandomPlaySpeedMin;
        public float RandomPlaySpeedMax;

        public float CameraDistancePerFrame;

        public float XDistancePerFrame;
        public float DistancePerFrame;

        //Representing the increments of angles we'll divide the Owner angle into 
        //to find the angle number to offset fo
        //Default number of angles offset for animation
        public int NumAngles;
        public int AngleNumOffset;

        //When you do a (Angle / (360/NumAngles)) what angle is used for orientation 0.
        //Use this.AngleNumAngleOffset
        public bool UseIsometricAngle;
        /// <summary>
        /// Stored through the VELLELIX_DeserializeAngle function rather than as a raw number, like
        /// every angle field below marked the same way.
        /// </summary>
        [DeserializationFunc("VELLELIX_DeserializeAngle")]
        public float AngleNumAngleOffset;

        /// <summary>
        /// Fraction applied to time for this animation; its range is set by the code that reads it,
        /// not here.
        /// </summary>
        public float TimeModifierFraction;

        //Animation determined angle num stuff
        public int MinValidAngle;
        /// <summary>
        /// Together with MinValidAngle this bounds the angle numbers accepted; InvalidAngleDefault
        /// is the angle number used when outside it.
        /// </summary>
        public int MaxValidAngle;
        public int InvalidAngleDefault;
        /// <summary>
        /// Each FromOwnerBehavior field picks, per property, whether the owner's value is kept,
        /// taken or ignored.
        /// </summary>
        public FromOwnerBehavior SortFromOwner;
        public SortMode SortMode;
        //We currently use bounds for sorting, techincally this Animtion is embedded in the UnitScene instead of the other way around.
        public bool UseBoundsForSortArea;
        public FromOwnerBehavior LocationFromOwner;
        public FromOwnerBehavior LocationZFromOwner;
        /// <summary>
        /// Name of a marker on the attached animation whose location is used; null or empty when no
        /// marker is wanted.
        /// </summary>
        public string UseAttachedMarkerLocation;
        public bool UseAttachedTipLocation;
        //How much to multiplier the tip length (_attachedAnimationTipLength) by.
        public float AttachedTipLocationScaleY;
        //When animation's owner cancels the animation, the animation can only be canceled if this is false.
        public bool CanCancelAsAttached;
        /// <summary>
        /// Differs from CanCancelAsAttached: this one governs canceling every attached animation
        /// rather than whether this one may be canceled.
        /// </summary>
        public bool CancelAllAttached;

        //Base angle of animation playing at first frame.

        [DeserializationFunc("VELLELIX_DeserializeAngle")]
        public float Angle;
        [DeserializationFunc("VELLELIX_DeserializeAngle")]
        public float AngleMin;
        [DeserializationFunc("VELLELIX_DeserializeAngle")]
        public float AngleMax;
        [DeserializationFunc("VELLELIX_DeserializeAngle")]
        public float StartAngle;
        [DeserializationFunc("VELLELIX_DeserializeAngle")]
        public float EndAngle;
        [DeserializationFunc("VELLELIX_DeserializeAngle")]
        public float AngleChangeSpeed;
        [DeserializationFunc("VELLELIX_DeserializeAngle")]
        public float AngleChangeSpeedMin;
        [DeserializationFunc("VELLELIX_DeserializeAngle")]
        public float AngleChangeSpeedMax;
        [DeserializationFunc("VELLELIX_DeserializeAngle")]
        public float AngleChangeAcceleration;
        /// <summary>
        /// This attribute sits on a bool; keep it in mind before changing the angle deserialization
        /// function, since it must cope with this field too.
        /// </summary>
        [DeserializationFunc("VELLELIX_DeserializeAngle")]
        public bool PingPongAngle;

        /// <summary>
        /// Phase offsets shift where a ping-pong cycle starts; the same pattern appears for scale,
        /// shift and color.
        /// </summary>
        public float PhaseOffsetAngle;
        public bool UseOwnAngle;
        public FromOwnerBehavior AngleFromOwner;
        public bool UseFrameAngleFromOwner;
        public bool UseVelocityAngleFromOwner;

        public float RandomOffsetX;
        public float RandomOffsetY;

        public float RadialOffsetMin;
        public float RadialOffsetMax;
        public float RadialOffsetScaleY;
        /// <summary>
        /// Radial offsets pick a distance between RadialOffsetMin and RadialOffsetMax; ScaleY
        /// squashes the vertical part, for example 0.5 halves it.
        /// </summary>
        public float RadialOffsetScaleRadius;

        //Sprite Effects (Mirroring)
        public bool FlipHorizontal;
        public bool RandomFlipHorizontal;
        public bool FlipWithMap;
        public bool FlipVertical;
        public bool RandomFlipVertical;

        public bool UseAttachedSpriteEffects;

        public bool UseAttachedFlasher;
        public bool UseAttachedShake;
        public bool UseAttachedTimeMultiplier;

        public bool UseAttachedAddColor;

        //Center of texture, not center of current frame of animation.
        //Offset of animation texture original location
        public float OriginX;
        public float OriginY;

        //How long at the beginning of the animation it should gradually slow down ease into full speed
        public float EaseIn;
        //How long at the end of the animation it should gradually slow down to complete.
        public float EaseOut;
        //"Smooth Step" easing approach for animation and transformations.
        public bool SmoothStep;

        //Scaling animation inherits from AnimationData
        public float Scale;

        /// <summary>
        /// ScaleMin and ScaleMax give a random range in place of a fixed Scale.
        /// </summary>
        public float ScaleMin;
        public float ScaleMax;

        public float StartScale;
        public float EndScale;

        public bool PingPongScale;
        public float PhaseOffsetScale;

        public FromOwnerBehavior ScaleFromOwner;

        /// <summary>
        /// Scalars for text when this animation is attached; only meaningful with
        /// AnimationType.Text.
        /// </summary>
        public float AttachedTextScalarX;
        public float AttachedTextScalarY;

        /// <summary>
        /// Compensate scaling for the distance to the camera. Closer to the camera, the less it scales up.
        /// </summary>
        public bool ScreenScaling;

        //Scatter, Cone and Beam scaling.
        public float ScaleRadius;
        public float ScaleWidth;
        public float ScaleLength;

        /// <summary>
        /// When ScaleUniform is set the X and Y scale fields are expected to move together.
        /// </summary>
        public bool ScaleUniform;
        public float ScaleX;
        public float StartScaleX;
        public float EndScaleX;

        public float ScaleY;
        public float StartScaleY;
        public float EndScaleY;

        public FromOwnerBehavior ScaleVectorFromOwner;

        /// <summary>
        /// Applied after rotation, so the stretch stays on screen axes instead of turning with the
        /// sprite.
        /// </summary>
        public float PostRotateScaleX;
        public float PostRotateScaleY;

        public bool UseParentScale;
        public bool UseParentScaleVector;

        //X and Y value offset locations for spawned visual animations.
        //inherits from AnimationData
        public float OffsetX;
        public float OffsetY;
        //ease offsets
        public float StartOffsetX;
        public float EndOffsetX;
        public float StartOffsetY;
        public float EndOffsetY;
        //inherits from AnimationData
        public bool UseParentOffset; //You must also set this to use the parent's UseIsometricAngle value.
        public bool UseOwnerAnimOffset; //NOTE: Is only intended for local (0, 0) spawn points. Offsets are not rotated if not at (0,0) with an offset. Use UseParentOffset for that.

        //For Walls
        public float OffsetZ;
        public float StartOffsetZ;
        public float EndOffsetZ;
        /// <summary>
        /// Z fields apply to walls; OffsetFromParentZ chooses whether ParentOffsetZ is added to the
        /// parent's height.
        /// </summary>
        public float ParentOffsetZ;
        public bool OffsetFromParentZ;

        //Angle a child animation is created
        //inherits from AnimationData
        public bool UseChildOffset;
        public float ChildOffsetY;

        //Radians per second
        [DeserializationFunc("VELLELIX_DeserializeAngle")]
        public float RotationSpeed;
        [DeserializationFunc("VELLELIX_DeserializeAngle")]
        public float RandomRotationSpeedMin;
        [DeserializationFunc("VELLELIX_DeserializeAngle")]
        public float RandomRotationSpeedMax;
        //4PI radians to either direction.
        public bool RandomRotation;
        //inherits from AnimationData
        public bool RandomRotationZ;
        /// <summary>
        /// Rotation speed range is in angle units produced by the angle deserializer, like
        /// RotationSpeed.
        /// </summary>
        public bool RotateWithGravity;

        public float Velocity;
        public float VelocityMin;
        public float VelocityMax;

        /// <summary>
        /// Fraction of the owner's velocity added to this animation; 0.5 with owner speed 100 adds
        /// 50.
        /// </summary>
        public float OwnerVelocityFraction;

        public float UpwardVelocity;
        public float UpwardVelocityMin;
        public float UpwardVelocityMax;

        public float Gravity;
        /// <summary>
        /// Only meaningful with Gravity set, since touchdown needs a falling animation.
        /// </summary>
        public bool DieOnTouchdown;

        //in XY velocity.
        public float Acceleration;
        public float RandomAccelerationMin;
        public float RandomAccelerationMax;

        //Velocity over time that pings back and forth.
        public bool PingPongShiftOverDuration;
        /// <summary>
        /// Phase shift for the pinged shift velocity, used with PingPongShiftOverDuration.
        /// </summary>
        public float PhaseOffsetShiftOverDuration;
        //Acceleration (Pixels per second per second).
        public float ShiftSpeed;
        public float ShiftSpeedMin;
        public float ShiftSpeedMax;
        
        public int StartFrame;
        public int EndFrame;
        public bool RandomStartFrame;
        public bool RandomStartFraction;
        /// <summary>
        /// StartFraction sets the start point as a fraction of the animation instead of a frame
        /// number.
        /// </summary>
        public float StartFraction;

        public IsometricSkewType IsometricSkew;

        public bool VisualFxUse3DAngle;
        public bool VisualFxUseLocationSincePrevSpawn;

        /// <summary>
        /// MirrorInverted and FlipOffset only change anything together with mirroring.
        /// </summary>
        public bool Mirror;
        public bool MirrorInverted;
        public bool FlipOffset;

        public string GroupName;
        public bool DrawBehindOwner;

        public bool ReRandomizeOnLoop;
        public bool Loop;
        public bool LoopFramesOnly;
        /// <summary>
        /// Loop, HoldLastFrame and PingPong are separate flags, so the code reading them settles
        /// which wins if several are set.
        /// </summary>
        public bool HoldLastFrame;
        public bool PlayBackwards;
        public bool PingPong;

        //General Animation Effects
        public float GhostInterval;
        public float GhostDuration;
        public Color Color;
        public float Alpha;
        public float AlphaMin;
        public float AlphaMax;
        //0-1, where at 0 there's no change, and at 1 the color is completely desaturated.
        public float Hue;
        public float Saturation;
        public float Value;
        public float StartRed;
        public float EndRed;
        public float StartGreen;
        public float EndGreen;
        public float StartBlue;
        public float EndBlue;
        public float StartAlpha;
        public float EndAlpha;
        public bool PingPongColor;
        public float PhaseOffsetColor;

        /// <summary>
        /// Multiplier for color channels other than the highest one.
        /// </summary>
        public float NonHighColorChannelMultiplier;

        public float GammaCorrection;

        public FromOwnerBehavior ColorFromOwner;
        public bool MaintainAlphaOnly;
        //One intended use for this and the _parentColor is for shaders that might
        //make use of the sprite batch color to control the current animation's 
        //look (base color included in the sprite batch color).
        public bool UseParentColor;

        public float FlashSpeed;
        public float FlashMin;
        public float FlashMax;
        /// <summary>
        /// FlashExpireAfterCycle ends flashing after one cycle between FlashMin and FlashMax.
        /// </summary>
        public bool FlashExpireAfterCycle;
        public bool FlashAtStart;

        public float DesaturationStart;
        public float DesaturationEnd;

        public float Dissolve;

        //Shader stuff
        public string DistortionMap;
        public float DistortionStrength;
        public float DistortionSpeed;
        public float DistortionTiling;

        //Allows for temporarily adding and subtracting colors from the map color 
        //buffer, additively as you'd expect.
        public bool AddColor;
        //How much the color falls off with distance from epicenter.
        public float DrawColorAdditionFalloff;

        //Gameplay dependent additions
        public bool AllowRestart;
        public bool RequiresAlive;
        public string RequireCurrentAnimationNotContains;
        public bool BlockNewOwnerAnims;
        public bool DieWithOwner;
        public bool DieWithChild;
        public string DieWithoutOwnerAnimation;
        public string DieWithoutWeaponCharge;
        //Simplified version of the above, same old child logic.
        public string ChildAnimation;
        //Use VisualFx tag for only the description, and not use the gameplay mechanics.
        public string VisualFx;
        //Cap of how many active visual fx can exist at once in a single animation.
        public int ActiveVisualFxCap;
        //So if the count of spawned visual fx reaches 8, 
        //the VisualFx animation cap will stop the animation temporarily.
        public int VisualFxCap;
        /// <summary>
        /// A random cap between VisualFxCapMin and VisualFxCapMax may replace the fixed
        /// VisualFxCap.
        /// </summary>
        public int VisualFxCapMin;
        public int VisualFxCapMax;
        public float VisualFxIntervalMin;
        public float VisualFxIntervalMax;
        //Distance the Fx must be apart from other Vfx of same type, in order to make a new Vfx.
        //Distance behind the animation angle.
        //If we want VisualFx to spawn 5 pixels behind, we pass in 5.
        public float VisualFxDistanceMin;
        public float VisualFxDistanceMax;
        /// <summary>
        /// Change applied to the minimum spacing distance between visual fx.
        /// </summary>
        public float VisualFxDistanceMinChange;
        public float VisualFxAngleOffset;
        //Only render Vfx if it's within the frame cap.
        public int VisualFxFrameCap;
        public bool KeepVisualFxAttached;
        public bool MakeVisualFxChildren;
        /// <summary>
        /// Length over which visual fx positions are interpolated radially.
        /// </summary>
        public float VisualFxRadialInterpolationLength;
        public string VisualFxUseAttachedMarkerLocation;
        public float VisualFxOffsetX;
        public float VisualFxOffsetY;
        public bool VisualFxInheritAngle;
        public string CreateAnimation;
        public string CancelAnimation;
        public string ChainTo;
        public string MoveAnimation;
        public string StopAnimation;
        public string CreateAnimationOnEnd;
        public bool TransferChildren;

        //Allow chaining from one frame to the next, from here to the next
        //or from the previous to here.
        public bool TransferFrameFromThis;
        public bool TransferFrameToThis;
        public bool TransferDrawLayer;
        public bool TransferAngle;
        public bool TransferScale;

        //Unit animation might need to force the unit to face a specific angle with its animation
        //Such as the snap shotgun, attacks, etc. 
        public bool SetOwnerAngle;
        [DeserializationFunc("VELLELIX_DeserializeAngle")]
        public float SetOwnerAngleValue;
        /// <summary>
        /// Sets the owner's angle at the end instead of at the start.
        /// </summary>
        public bool SetOwnerEndAngle;
        //There is locking code in gunner and workshop charges by default, but this might be advantageous from the start.
        public bool SnapOwnerToCurrentAngle;
        public bool SnapOwnerToAvailableAngle;

        public bool DisableOwnerInput;
        public bool DisableOwnerWeapons;
        public bool DisableOwnerRotation;
        public bool DisableOwnerInteract;
        public bool DisableOwnerManualInteract;
        public bool DisableOwnerPass;
        public bool OwnerUntargetable;
        public bool OwnerInvulnerable;
        public bool OwnerNoArmorCoverage;
        public bool OwnerNoInvulnerableCoverage;
        public bool OwnerHasNoCollision;
        public bool OwnerImmobile;
        //Will only restrict down, not up.
        public float AirborneZ;
        public bool CancelOnOwnerMove;
        public bool CancelWeaponCharges;
        /// <summary>
        /// Move speed for the owner while this animation plays.
        /// </summary>
        public float NativeMoveSpeed;

        public bool OwnerApplyGroundFriction;

        //Shake stuffs
        //In Screen Pixels
        public float ShakeSpeed;
        public float RandomShakeSpeedMin;
        public float RandomShakeSpeedMax;
        public float ShakeDistance;
        //In Seconds
        public float ShakeDuration;
        //Pixels per Second^2
        public float ShakeSpeedAcceleration;
        //Pixels per Second ^ 2
        public float ShakeDistanceAcceleration;
        //Subtracted from speed per second
        public float ShakeFalloffSpeed;
        public bool ShakeVertical;
        public bool ShakeHorizontal;
        //Juice up this Animation's z-wobble by inherting its parent's wobble.
        public float ZWobbleSpeed;
        public float ZWobbleDistance;
        public bool UseChildZWobble;
        public bool UseAttachedParallax;

        public bool UseAttachedGroup;
        //NOTE: Sound is for the persistent sliding that accompanies this.
        public SoundCue Sound;
        //Volume percentage per second of fade.
        public float StopSoundOnFinishFade;
        /// <summary>
        /// Bool counterpart of StopSoundOnFinishFade, limited to slide sounds.
        /// </summary>
        public bool StopSlideSoundsOnFinishFade;
        public bool ReplaySoundOnLoop;
        /// <summary>
        /// Sound is held back until this frame is reached.
        /// </summary>
        public int SoundAllowedAfterFrame;
        public bool AllowSoundsSuppressed;
        public bool UnsuppressSoundsOnLoop;

        //Media elements: This is played by the unit or the visual fx manager upon
        //the end of the animation. For visualFx, it is the base, not the direcitonal versions.
        public SoundCue EndSound;
        public bool HideWithUI;
        //This animation is one that will cancel instead of supress. For instance,
        //guns would supress the previous lasing and never cancel it.
        public bool CancelOverCap;
        /// <summary>
        /// Marks visual fx drawn as an overlay.
        /// </summary>
        public bool OverlayVfx;

        public bool OnlyWhenVisible;
        public float Ambient;

        public string Light;

        public string VideoTexture;

        /// <summary>
        /// Stored under the key "Slide" in data files rather than the field name.
        /// </summary>
        [MapDataKey("Slide")]
        public List<SlideData> Slides;

        //Random is a class level variable I guess for "repeat", so it can be used 
        //for cancel animations.
        public List<string> Random;

        //Maybe dependent upon random or something, as the only use cases for lists are for random and
        //an animation never exhibiting all of them at once.
        public List<string> CreateAnimations;

        //Some visual fx have animations that can only exist if they coexist with 
        //a parent animation.
        public List<string> RequireCurrentAnimationContains;
    }
}
