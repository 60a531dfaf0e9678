/*
 * Declares a disposable effect: init takes EffectData and a source Weapon, affectUnit applies it
 * to a Unit, and update advances it by elapsed seconds. Getters report modifier, type, duration
 * and remaining duration, and Draw renders it.
 */
using System;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Combat
{
    public interface IEffect : IDisposable
    {
        Unit Unit { get; }
        EffectData Data { get; }

        void init(EffectData data, Weapon source);
        void affectUnit(Unit unit);

        bool update(float elapsedSeconds);
        void reapply();
        void end();
        bool hasAnimation();

        float getModifier();
        void setAmount(int amount);
        string getName();
        EffectData.EffectType getType();
        float getDuration();
        float getRemainingDuration();

        void Draw(SpriteBatch spriteBatch);
    }
}
