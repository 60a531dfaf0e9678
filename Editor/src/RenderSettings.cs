/*
 * Holds the preview's post-processing settings as public properties and converts them to and from
 * a JSON string with Json.NET for storage in application settings. `DeserializeFromString` returns
 * a default object whenever the string is empty, cannot be parsed, or parses to null, so callers
 * never receive null.
 */
using System;
using FENRELIX.Rendering;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;

namespace Editor
{
    public class RenderSettings
    {
        public float blurStrength { get; set; }
        public float blurDistance { get; set; }
        public string bloomType { get; set; }
        public float vignetteRadius { get; set; }
        public Color vignetteColor { get; set; }
        public Vector3 ambientColor { get; set; }
        public bool ambientEnable { get; set; }
        public bool enable { get; set; }

        public RenderSettings()
        {
            // Default vignette colour has zero alpha.
            vignetteColor = Color.TransparentBlack;
        }

        public string SerializeToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static RenderSettings DeserializeFromString(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return new RenderSettings();
            }

            RenderSettings rs = null;

            try
            {
                // Any parse failure is caught and leaves `rs` null, which the check below turns
                // into defaults.
                rs = JsonConvert.DeserializeObject<RenderSettings>(s);
            }
            catch(Exception)
            {
                // If the settings file no longer matches this class, that's not fatal.
                // It will just be cleared out on the next save.
            }
            
            // A JSON text of "null" deserializes to null without throwing, so this check also
            // covers that case.
            if(rs == null)
            {
                return new RenderSettings();
            }
            else
            {
                return rs;
            }
        }
    }
}
