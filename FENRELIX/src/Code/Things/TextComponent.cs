/*
 * Owns the text boxes attached to a thing and lets scripts create, change, find and destroy them.
 * Boxes come from TextSystem and are returned to it, and creating or destroying one marks the
 * owner dirty in World. ModifyTextBox applies a set of script arguments to every box that passes
 * the AffectText and ExcludeText filters, and applies each optional argument only when it is
 * present.
 */
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Systems;

using Microsoft.Xna.Framework;
using NLua;
using System;
using System.Collections.Generic;

namespace FENRELIX.Code.Things
{
    public sealed class TextComponent : ThingComponent
    {
        public List<GUIComponentTextBox> TextBoxes;

        public TextComponent(Thing owner) : base(owner)
        {
            TextBoxes = new List<GUIComponentTextBox>();
        }

        /// <summary>
        /// Every box is returned to TextSystem before the list is emptied, so a reset thing holds
        /// no boxes.
        /// </summary>
        public override void Reset()
        {
            if (TextBoxes != null)
            {
                foreach (GUIComponentTextBox textBox in TextBoxes)
                {
                    TextSystem.Dispose(textBox);
                }

                TextBoxes.Clear();
            }
        }

        public GUIComponentTextBox CreateTextBox()
        {
            GUIComponentTextBox textBoxData = TextSystem.Create();
            textBoxData.AttachedTo = Owner;
            TextBoxes.Add(textBoxData);
            World.MarkDirty(Owner);
            return textBoxData;
        }

        /// <summary>
        /// Both filters compare against each box's LastHelpTextId: AffectText keeps only matching
        /// boxes, ExcludeText skips matching ones, and both can apply at once.
        /// </summary>
        public void ModifyTextBox(string text, ScriptArgs args)
        {
            string constraintInclusive = args.String("AffectText", null);
            string constraintExclusive = args.String("ExcludeText", null);

            foreach (GUIComponentTextBox textBox in TextBoxes)
            {
                if (constraintInclusive != null && 
                    textBox.LastHelpTextId != constraintInclusive)
                {
                    continue;
                }

                if (constraintExclusive != null &&
                    textBox.LastHelpTextId == constraintExclusive)
                {
                    continue;
                }

                // text only switches this step on; the key looked up comes from args.Text and is
                // shown as its description or its display name.
                if (text != null)
                {
                    string textKey = args.Text;
                    bool useDescription = args.Bool("UseDescription");
                    if (useDescription)
                    {
                        string description = GameDataManager.GetDescription(textKey);
                        textBox.SetText(description);
                    }
                    else
                    {
                        string displayName = GameDataManager.GetDisplayName(textKey);
                        textBox.SetText(displayName);
                    }
                }

                // TransparentBlack and TransparentWhite serve as "not given" markers, so those
                // exact colors cannot be requested through Color or ColorTarget.
                if (args.ColorByName("Color", Color.TransparentBlack) != Color.TransparentBlack)
                {
                    textBox.SetTextColor(args.Color);
                }

                // -1 marks an absent float; zero and above are applied.
                float fadeTarget = args.Float("FadeTarget", -1);
                if (fadeTarget >= 0)
                {
                    textBox.FadeTarget = fadeTarget;
                    textBox.Data.FadeTarget = fadeTarget;
                }

                float fadeDuration = args.Float("FadeDuration", -1);
                if (fadeDuration >= 0)
                {
                    // Durations become rates: a FadeDuration of 0.25 gives a speed of 4, and 0
                    // gives positive infinity.
                    textBox.Data.FadeSpeed = 1.0f / fadeDuration;
                }

                float scaleTarget = args.Float("ScaleTarget", -1);
                if (scaleTarget >= 0)
                {
                    textBox.ScaleTarget = scaleTarget;
                    textBox.Data.ScaleTarget = scaleTarget;
                }

                float scaleDuration = args.Float("ScaleDuration", -1);
                if (scaleDuration >= 0)
                {
                    textBox.Data.ScaleSpeed = 1.0f / scaleDuration;
                }

                Color colorTarget = args.ColorByName("ColorTarget", Color.TransparentWhite);
                if (colorTarget != Color.TransparentWhite)
                {
                    textBox.ColorTarget = colorTarget;
                }

                float colorDuration = args.Float("ColorDuration", -1);
                if (colorDuration >= 0)
                {
                    textBox.Data.ColorChangeSpeed = 1.0f / colorDuration;
                }

                if (args.Bool("AutoSetDataProperties", false))
                {
                    // Every key of args.Table is written onto textBox.Data by reflection; a key
                    // that is not a string passes a null name.
                    LuaTable object_table = args.Table;
                    if(object_table != null)
                    {
                        foreach (var key in object_table.Keys)
                        {
                            object value = object_table[key];
                            ReflectionHelper.SetProperty(textBox.Data, key as string, value);
                        }
                    }
                }

                // Only the presence of Font matters. The font applied is the one already in Data,
                // which the reflection step above may just have set.
                if(args.String("Font", null) != null)
                {
                    textBox.SetFont(textBox.Data.Font);
                }

                // The defaults are the current values, so absent params leave them unchanged.
                textBox.ParamValue =  args.Float("ParamValue", textBox.ParamValue);
                textBox.ParamTarget = args.Float("ParamTarget", textBox.ParamTarget);

                string tooltipKey = args.String("TooltipKey", null);
                LuaTable tooltipData = args.LuaTable("TooltipData", null);
                if(tooltipKey != null)
                {
                    textBox.SetupTooltip(tooltipKey, tooltipData);
                }

                // Checked with HasArg so that a missing argument keeps the current setting instead
                // of clearing it.
                if (args.HasArg("BlockTooltip"))
                {
                    textBox.BlockTooltip = args.Bool("BlockTooltip");
                }

                string luaKey = args.String("LuaKey", null);
                object luaValue = args.Table != null ? args.Table["LuaValue"] : null;
                // Called for every box, even when LuaKey or LuaValue is absent and null is passed.
                textBox.SetLuaParam(luaKey, luaValue);

                bool markDirty = args.Bool("MarkDirty", false);
                if (markDirty)
                {
                    textBox.ReReadText();
                }

                if (args.Bool("ReReadImmedaitely", false))
                {
                    textBox.ReReadTextImmediately();
                }
            }
        }

        /// <summary>
        /// A scratch list shared by all instances, filled and cleared within one DestroyTextBox
        /// call. Boxes are removed after the loop because changing TextBoxes during foreach would
        /// throw.
        /// </summary>
        private static List<GUIComponentTextBox> s_toRemove = new List<GUIComponentTextBox>();
        public void DestroyTextBox(string text, bool firstOnly = false)
        {
            foreach (GUIComponentTextBox textBox in TextBoxes)
            {
                // A null text matches every box, and firstOnly stops after the first match. World
                // is marked dirty even when nothing matched.
                if (text == null || textBox.GetText() == text)
                {
                    s_toRemove.Add(textBox);
                    if (firstOnly)
                    {
                        break;
                    }
                }
            }

            foreach (GUIComponentTextBox textBox in s_toRemove)
            {
                TextSystem.Dispose(textBox);
                TextBoxes.Remove(textBox);
            }
            s_toRemove.Clear();
            World.MarkDirty(Owner);
        }

        /// <summary>
        /// Returns the first box whose Data.Name equals name, or null when none does.
        /// </summary>
        public GUIComponentTextBox FindTextBox(string name)
        {
            foreach(GUIComponentTextBox textBox in TextBoxes)
            {
                if(textBox.Data.Name == name)
                {
                    return textBox;
                }
            }

            return null;
        }
    }
}
