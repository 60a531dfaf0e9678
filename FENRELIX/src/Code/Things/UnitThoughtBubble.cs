/*
 * Shows a unit's status icons above it, each with optional text or a running count, starting one
 * at a time. Callers add entries through the queue, unique, low-priority, increment and immediate
 * methods, which differ in whether they skip, merge with or clear an entry that is current or
 * waiting. update starts the next entry once none is current or 1.25 seconds have passed since the
 * current one spawned. startNext builds a text visual effect with scale, float and fade transforms
 * and adds it to the map. It keeps the entry as current, so later calls can rewrite its text in
 * place.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    public class UnitThoughtBubble
    {
        public class StatusFx
        {
            public string IconName { get; set; }
            public string IconText { get; set; }
            public string Text { get; set; }
            public string PluralText { get; set; }
            public int Count { get; set; }

            public float Scale { get; set; }
            public Color TextColor { get; set; }
            public Color TextOutlineColor { get; set; }

            public float SpawnTime { get; set; }
            public float FloatTime { get; set; }
            public float FadeTime { get; set; }

            public TextVisualFx Fx { get; set; }

            public StatusFx()
            {
                // Defaults give one second of float and a quarter second of fade; the queue
                // methods overwrite both.
                FloatTime = 1.0f;
                FadeTime = 0.25f;
                TextColor = new Color(0, 122, 239);
                TextOutlineColor = Color.White;
            }

            /// <summary>
            /// Rebuilds the shown text from Count. Zero shows Text alone, one shows a plus sign,
            /// the number and Text, and more use PluralText; Count 3 with plural "coins" gives "+3
            /// coins". Nothing happens until the entry has an effect and Text.
            /// </summary>
            public void setupText()
            {
                if (Fx == null || Text == null)
                {
                    return;
                }

                if (Count == 0)
                {
                    Fx.VisualText.setText(Text);
                }
                else if (Count == 1)
                {
                    Fx.VisualText.setText("+");
                    Fx.VisualText.addNumber(Count);
                    Fx.VisualText.addText(" " + Text);
                }
                else
                {
                    Fx.VisualText.setText("+");
                    Fx.VisualText.addNumber(Count);
                    Fx.VisualText.addText(" " + PluralText);
                }

                if (IconText != null)
                {
                    Fx.IconText.setText(IconText);
                }
            }
        }

        Unit Owner { get; set; }
        Queue<StatusFx> m_queuedStatusFx = new Queue<StatusFx>();
        StatusFx m_lastStatusFx = null;

        public UnitThoughtBubble(Unit owner)
        {
            Owner = owner;
        }

        public void update(float elapsedSeconds)
        {
            // The next entry starts 1.25 seconds after the last spawn, whatever its own float and
            // fade times are. With nothing waiting, startNext just clears the current entry,
            // leaving the bubble idle.
            if (m_lastStatusFx == null || World.isTimePast(m_lastStatusFx.SpawnTime + 1.25f))
            {
                startNext();
            }
        }

        public StatusFx queue(string iconName)
        {
            return queue(iconName, null, 1.0f);
        }

        public StatusFx queue(string iconName, string text, float scale)
        {
            return queue(iconName, text, null, 0, scale, 1, 0.25f);
        }

        /// <summary>
        /// Returns null and queues nothing when iconName is null or UI animations are off, so
        /// callers must handle a null result.
        /// </summary>
        public StatusFx queue(string iconName, string text, string pluralText, int count, float scale, float floatTime, float fadeTime)
        {
            if (iconName == null
                || !ConfigOptions.ShowUIAnimations)
            {
                return null;
            }

            StatusFx fx = new StatusFx();
            fx.IconName = iconName;
            fx.Count = count;
            fx.Text = text;
            fx.PluralText = pluralText;
            fx.Scale = scale;
            fx.FloatTime = floatTime;
            fx.FadeTime = fadeTime;

            m_queuedStatusFx.Enqueue(fx);

            return fx;
        }

        public void queueUnique(string iconName)
        {
            queueUnique(iconName, null, 1.0f);
        }

        /// <summary>
        /// Queues only when the bubble is idle with nothing waiting; otherwise the request is
        /// dropped and null is returned.
        /// </summary>
        public StatusFx lowPriority(string iconName, string text, float scale)
        {
            if (m_lastStatusFx != null || m_queuedStatusFx.Count > 0)
            {
                return null;
            }
            return queueUnique(iconName, text, scale);
        }

        public StatusFx lowPriority(string iconName, string iconText, string text, float scale)
        {
            if (m_lastStatusFx != null || m_queuedStatusFx.Count > 0)
            {
                return null;
            }
            StatusFx fx = queueUnique(iconName, text, scale);
            if (fx != null)
            {
                fx.IconText = iconText;
            }
            return fx;
        }

        public StatusFx queueUnique(string iconName, string text, float scale)
        {
            if (iconName == null)
            {
                return null;
            }

            // Skipped when the current entry or any waiting entry has the same icon; text is not
            // compared here.
            if (m_lastStatusFx != null && m_lastStatusFx.IconName == iconName)
            {
                return null;
            }

            foreach (StatusFx s in m_queuedStatusFx)
            {
                if (s.IconName == iconName)
                {
                    return null;
                }
            }

            return queue(iconName, text, scale);
        }

        /// <summary>
        /// Merges into the current entry when it has this icon, or adds one when the bubble is idle
        /// with nothing waiting; otherwise returns null.
        /// </summary>
        public StatusFx incrementUniqueLowPriority(string iconName, string text, string pluralText, int count, float scale)
        {
            if (m_lastStatusFx != null && m_lastStatusFx.IconName == iconName)
            {
                return incrementUnique(iconName, text, pluralText, count, scale);
            }

            if (m_lastStatusFx == null && m_queuedStatusFx.Count == 0)
            {
                return incrementUnique(iconName, text, pluralText, count, scale);
            }
            return null;
        }

        public StatusFx incrementUnique(string iconName, string text, string pluralText, int count, float scale)
        {
            return incrementUnique(iconName, text, pluralText, count, scale, 1, 0.25f);
        }

        /// <summary>
        /// Rewrites the text of the current entry when its icon matches. Otherwise a new entry is
        /// queued, even if one with this icon is already waiting.
        /// </summary>
        public StatusFx replaceText(string iconName, string text)
        {
            if (iconName == null)
            {
                return null;
            }

            if (m_lastStatusFx != null && m_lastStatusFx.IconName == iconName)
            {
                m_lastStatusFx.Text = text;
                m_lastStatusFx.setupText();

                return m_lastStatusFx;
            }

            return queue(iconName, text, null, 0, 1, 1, 0.25f);
        }

        public StatusFx incrementUnique(string iconName, string text, string pluralText, int count, float scale, float floatTime, float fadeTime)
        {

            if (iconName == null)
            {
                return null;
            }

            // Merging needs both icon and text to match the current entry. Example: a current
            // entry at Count 2 given count 3 becomes Count 5 and is redrawn with its plural text.
            if (m_lastStatusFx != null && m_lastStatusFx.IconName == iconName && m_lastStatusFx.Text == text)
            {
                m_lastStatusFx.Count += count;
                m_lastStatusFx.setupText();

                return m_lastStatusFx;
            }

            // A waiting entry with the same icon blocks the request, and its count is left
            // unchanged.
            foreach (StatusFx s in m_queuedStatusFx)
            {
                if (s.IconName == iconName)
                {
                    return null;
                }
            }

            return queue(iconName, text, pluralText, count, scale, floatTime, fadeTime);
        }

        public void immediate(string iconName, string text, float scale)
        {
            immediate(iconName, text, scale, 1, 0.25f);
        }

        /// <summary>
        /// Drops every waiting entry and advances the current effect's transforms, then queues this
        /// one. The new entry still starts on the next update.
        /// </summary>
        public void immediate(string iconName, string text, float scale, float floatTime, float fadeTime)
        {
            clear();
            queue(iconName, text, null, 0, scale, floatTime, fadeTime);
        }

        public void immediateUnique(string iconName, string text, float scale, float floatTime, float fadeTime)
        {
            if (iconName == null)
            {
                return;
            }

            // Unlike queueUnique, a duplicate here must also match the text.
            if (m_lastStatusFx != null && m_lastStatusFx.IconName == iconName && m_lastStatusFx.Text == text)
            {
                return;
            }

            foreach (StatusFx s in m_queuedStatusFx)
            {
                if (s.IconName == iconName && s.Text == text)
                {
                    return;
                }
            }

            immediate(iconName, text, scale, floatTime, fadeTime);
        }

        public void clear()
        {
            m_queuedStatusFx.Clear();
            if (m_lastStatusFx != null)
            {
                m_lastStatusFx.Fx.AdvanceTransforms();
                m_lastStatusFx = null;
            }
        }

        void startNext()
        {
            // This is cleared first so that an empty queue leaves the bubble idle, which lets
            // low-priority and idle increment requests through again.
            m_lastStatusFx = null;

            if (m_queuedStatusFx.Count == 0)
            {
                return;
            }

            StatusFx fx = m_queuedStatusFx.Dequeue();

            TextVisualFx vfx = TextVisualFx.create(fx.IconName, Owner, 0);
            vfx.DrawLayer = DrawLayer.OVERLAY;
            // The height above the unit is 120 plus the overhead offset minus the Z offset; for
            // example, overhead 30 and OffsetZ 10 give 140.
            vfx.AttachOffsetZ = 120;
            if (Owner.getData().m_thingData != null)
            {
                vfx.AttachOffsetZ += Owner.getData().m_thingData.OverheadOffset;
                vfx.AttachOffsetZ -= Owner.getData().m_thingData.OffsetZ;
            }
            float duration = fx.FloatTime + fx.FadeTime;
            // The effect starts at zero scale and grows to fx.Scale over 0.15 s, while floating 40
            // units higher over the float plus fade time. Fade-in runs for FloatTime and chains
            // into a fade-out over FadeTime.
            vfx.Scale = 0;
            vfx.addTransform(ScaleTransform.create(vfx, fx.Scale, 0.15f));
            vfx.addTransform(FloatTransform.create(vfx, vfx.AttachOffsetZ + 40, duration));
            FadeTransform fadeIn = FadeTransform.create(vfx, 1, fx.FloatTime);
            vfx.addTransform(fadeIn);
            FadeTransform fadeOut = FadeTransform.create(vfx, 0, fx.FadeTime);
            fadeIn.chainTo(fadeOut);

           
            World.getMap().addVisualFx(vfx);

            // The spawn time drives the 1.25 second spacing in update.
            fx.SpawnTime = World.ElapsedTime;

            if (fx.Text != null)
            {
                // Text scale is the inverse of the icon scale times 0.8, which offsets the icon
                // scale; a scale of 2 gives 0.4.
                vfx.TextScale = 1.0f / fx.Scale * 0.8f;
                vfx.VisualText.Offset = new Vector2(0, 50);
                vfx.VisualText.setFont(Fonts.ThoughtBubble);
                vfx.VisualText.setTextColor(fx.TextColor);
                vfx.VisualText.setOutlineColor(fx.TextOutlineColor);
                vfx.VisualText.OutlineThickness = 2f;
                vfx.VisualText.setJustification(Justification.CENTER);
                vfx.VisualText.centerVertically();
                vfx.VisualText.UseWorldLocation = true;
                vfx.DrawLayer = DrawLayer.OVERLAY;
            }

            if (fx.IconText != null)
            {
                vfx.IconText.setFont(Fonts.SmallLetters);
                vfx.IconText.setTextColor(Color.Black);
                vfx.IconText.setJustification(Justification.CENTER);
                vfx.IconText.centerVertically();
                vfx.IconText.UseWorldLocation = true;
                vfx.DrawLayer = DrawLayer.OVERLAY;
            }

            // setupText runs only after Fx is assigned, because it returns early without it.
            m_lastStatusFx = fx;
            m_lastStatusFx.Fx = vfx;
            m_lastStatusFx.setupText();
        }
    }
}
