/*
 * Loads an effect blob holding a vertex and a pixel shader source and builds one or more GLSL
 * variants ("uber" children) that act as a single effect. Load reads the two length-prefixed UTF-8
 * sources and picks the variant count from the shader's file name. It compiles each child with a
 * preamble plus cumulative UBERINDEX defines, then merges the children's parameters into one
 * shared list. SetUberIndex picks the child that Flush drives, and Flush pushes the vertex
 * pointer, texture bindings and parameter values into it. Texture unit indices come from one
 * counter that 2D and 3D mappings share and that is reset on each Load.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.Platform;

using OT = OpenTK.Graphics.OpenGL;
using GL = OpenTK.Graphics.OpenGL.GL;

namespace Game.Windows
{
    public sealed class OpenGLEffect : AbstractEffect
    {
        /// <summary>
        /// Highest UBERINDEX define number, so variant effects get UberMaxIndex + 1 = 5 children.
        /// </summary>
        private const int UberMaxIndex = 4;

        private int _uberCount;
        public int UberCount 
		{ get{ return _uberCount; } private set{ _uberCount = value; } }

        int _uberIndex = 0;
        
        List<OpenGLEffectParameter> ParametersList = new List<OpenGLEffectParameter>();
        List<OpenGLEffectImpl> ChildEffects;
        int _textureUnitCount = 0;

        internal Dictionary<string, TextureMapping> TextureMappings =
            new Dictionary<string, TextureMapping>();

        internal Dictionary<string, TextureMapping> Texture3DMappings =
            new Dictionary<string, TextureMapping>();

        private static readonly string[] UberIndexDefines;

        /// <summary>
        /// Builds cumulative define strings: entry i holds UBERINDEX0 through UBERINDEXi. For
        /// example, entry 2 is "#define UBERINDEX0\n#define UBERINDEX1\n#define UBERINDEX2\n", so
        /// child i sees every define up to its own index.
        /// </summary>
        static OpenGLEffect()
        {
            UberIndexDefines = new string[UberMaxIndex + 1];
            for (int i = 0; i <= UberMaxIndex; ++i)
            {
                string result = String.Format("#define UBERINDEX{0}\n", i);
                string prev = (i == 0) ? "" : UberIndexDefines[i - 1];
                UberIndexDefines[i] = prev + result;
            }
        }

        /// <summary>
        /// Matches the name exactly and case-sensitively: listed names compile 5 variants and all
        /// others compile 1.
        /// </summary>
        static int GetUberParam(string name)
        {
            switch (name) {
            case "AlphaMask":
            case "Lighting3D":
            case "Lighting3DAlpha":
            case "Lighting3DFast":
            case "Terrain":
            case "TerrainContastFast":
            case "TerrainDesaturateFast":
            case "TerrainSaturateFast":
            case "YUVA":
            case "YUVAMask":
            case "YUVAAddColor":
            case "Phantom":
            case "Lit":
            case "NormalMap":
            case "MaskedColorChangeLit":
            case "DebugZ":
                return UberMaxIndex + 1;
            default:
                return 1;
            }
        }

        /// <summary>
        /// Children are disposed before the base. Before the first Load, ChildEffects is null but
        /// UberCount is zero, so the loop never touches it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            for (int i = 0; i < UberCount; ++i)
            {
                ChildEffects[i].Dispose();
            }
            
            base.Dispose(disposing);
        }

        /// <summary>
        /// An index at or above UberCount falls back to variant 0, so a single-variant effect
        /// ignores any positive index.
        /// </summary>
        public override void SetUberIndex(int i) {
            if (i < UberCount) {
                _uberIndex = i;
            }
            else {
                _uberIndex = 0;
            }
        }

        /// <summary>
        /// The order matters: counters reset and old children are released before new ones are
        /// built, and parameters can only be merged once every child exists.
        /// </summary>
        public override void Load(byte[] effectCode, string name) {
            Name = name;
            _uberIndex = 0;
            _textureUnitCount = 0;

            if (ChildEffects != null)
                UnlinkAll();
            
            LoadFromBinary(effectCode);
            
            EnumerateParametersFromChildren();
        }

        /// <summary>
        /// Blob layout is an int32 length followed by that many UTF-8 bytes for the vertex source,
        /// then the same for the pixel source. BinaryReader reads the length little-endian, and a
        /// zero length leaves that source empty.
        /// </summary>
        void LoadFromBinary(byte[] effectCode) {

            string vertexShader = "";
            string pixelShader = "";

            using (var stream = new MemoryStream(effectCode, false))
            using (var reader = new BinaryReader(stream)) {
                int cLen = reader.ReadInt32();
                if (cLen != 0) {
                    byte[] data = new byte[cLen];
                    int read = reader.Read(data, 0, cLen);
                    // Read can return fewer bytes than requested at the end of the stream, so this
                    // catches a truncated blob.
                    FENRELIX.Assert.That(read == cLen, "{0} == {1}", read, cLen);
                    vertexShader = Encoding.UTF8.GetString(data);
                }

                int sLen = reader.ReadInt32();
                if (sLen != 0) {
                    byte[] data = new byte[sLen];
                    int read = reader.Read(data, 0, sLen);
                    FENRELIX.Assert.That(read == sLen, "{0} == {1}", read, sLen);
                    pixelShader = Encoding.UTF8.GetString(data);
                }
            }
            // The variant count is keyed on the bare file name; for example, "shaders/Terrain.fx"
            // becomes "Terrain", which gives 5 children.
            var shaderName = FENRELIX.Code.Platform.PlatformFile.GetFileNameWithoutExtension(Name);

            UberCount = GetUberParam(shaderName);
            ChildEffects = new List<OpenGLEffectImpl>(UberCount);

            for (int i = 0; i < UberCount; ++i) {
                // Defines are placed ahead of the shader body so that its preprocessor checks can
                // see them.
                var definition = GLSLShader.PREAMBLE + UberIndexDefines[i];
                var fileName = shaderName;
                var vertex = definition + vertexShader;
                // Multi-variant children get an index suffix (Terrain0 to Terrain4), while single
                // ones keep the plain name.
                var name = UberCount > 1 ? (fileName + i) : fileName;
                var pixel = definition + pixelShader;
                var newEffect = new OpenGLEffectImpl(this, name, vertex, pixel, i);
                ChildEffects.Add(newEffect);
                // The flags are OR-ed, so the effect reports a need if any of its variants has it.
                Uses3DCamera |= newEffect.Uses3DCamera;
                UsesCameraCenter |= newEffect.UsesCameraCenter;
                Needs2DProjection |= newEffect.Needs2DProjection;
                NeedsLightData |= newEffect.NeedsLightData;
            }
        }

        /// <summary>
        /// Uses the previous UberCount to release the old children, and clears the mappings so the
        /// new children register textures from an empty table.
        /// </summary>
        void UnlinkAll() {
            for (int i = 0; i < UberCount; ++i) {
                ChildEffects[i].Dispose();
            }

            TextureMappings.Clear();
            Texture3DMappings.Clear();
        }
        
        /// <summary>
        /// Creates one merged parameter per distinct name, in first-seen order across the children.
        /// A name seen again only passes the later child's element count and size to
        /// ApplyNextChildData. PostInit runs once every child has reported.
        /// </summary>
        void EnumerateParametersFromChildren()
        {            
            Debug.Assert(ChildEffects.Count > 0);

            ParametersList.Clear();
            Parameters.Clear();
            
            foreach (OpenGLEffectImpl child in ChildEffects) {
                foreach (var childParam in child.ParametersList) {
                    IPlatformEffectParameter existingParam;

                    if (Parameters.TryGetValue(childParam.Name, out existingParam)) {
                        (existingParam as OpenGLEffectParameter).ApplyNextChildData(childParam.ElementCount, childParam.TotalSize);
                        continue;
                    }
                    
                    var newParam = new OpenGLEffectParameter(childParam.Name, childParam.ElementCount, 
                        ChildEffects.Count, childParam.TotalSize);
                    
                    ParametersList.Add(newParam);
                    Parameters.Add(childParam.Name, newParam);
                }
            }
            
            foreach (var param in ParametersList) {
                param.PostInit();
            }
        }

        /// <summary>
        /// Only the selected child receives data. textureUnit advances through the ref calls,
        /// starting at 0 on each flush, with 2D mappings bound before 3D ones.
        /// </summary>
        public override void Flush(IntPtr vertPtr) {
            OpenGLEffectImpl child = ChildEffects[_uberIndex];
            child.Flush(vertPtr);

            int textureUnit = 0;

            foreach (TextureMapping tm in TextureMappings.Values) {
                child.ApplyTextureMapping(tm.EffectIndex, tm.AssignedTexture, ref textureUnit);
            }

            foreach (TextureMapping tm in Texture3DMappings.Values) {
                child.ApplyTexture3DMapping(tm.EffectIndex, tm.AssignedTexture, ref textureUnit);
            }

            // The active unit is reset only when some mapping advanced the counter.
            if (textureUnit != 0) {
                // Reset active texture back to zero
                GL.ActiveTexture(OT.TextureUnit.Texture0);
            }

            // Merged parameter i is matched to the child's entry i by position. A null entry means
            // that child lacks the parameter and is skipped, and the assert checks that the names
            // line up.
            for (int i = 0; i < ParametersList.Count; ++i) {
                OpenGLEffectParameterImpl childParam = child.ParametersList[i];
                
                if (childParam != null) {
                    OpenGLEffectParameter param = ParametersList[i];
                    Debug.Assert(childParam.Name == param.Name);
                    param.ApplyToParameter(childParam);
                }
            }
        }

        /// <summary>
        /// An unregistered name throws KeyNotFoundException from the indexer once asserts are
        /// compiled out. Only the texture id is stored, and binding happens in Flush.
        /// </summary>
        public override void SetTextureUniform(string uniformName, Texture2D tex) {
            Debug.Assert(TextureMappings.ContainsKey(uniformName));
            TextureMappings[uniformName].AssignedTexture = tex.Id;
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing.
        /// </summary>
        public override TextureMapping GetTextureMapping(string uniformName) {
            TextureMapping tm;
            return TextureMappings.TryGetValue(uniformName, out tm) ? tm : null;
        }

        public override void SetTexture3DUniform(string uniformName, Texture3D tex) {
            Debug.Assert(Texture3DMappings.ContainsKey(uniformName));
            Texture3DMappings[uniformName].AssignedTexture = tex.Id;
        }

        public override TextureMapping GetTexture3DMapping(string uniformName) {
            TextureMapping tm;
            return Texture3DMappings.TryGetValue(uniformName, out tm) ? tm : null;
        }

        /// <summary>
        /// A repeated name returns its existing index. A new name takes the next value of the
        /// counter shared with 3D mappings, so registering two 2D names and then one 3D name yields
        /// 0, 1, 2.
        /// </summary>
        internal int AddTextureMapping(string uniformName) {
            if (TextureMappings.ContainsKey(uniformName)) {
                return TextureMappings[uniformName].EffectIndex;
            }
            else {
                int unit = _textureUnitCount++;
                var tm = new TextureMapping(uniformName, unit);
                TextureMappings.Add(uniformName, tm);
                return unit;
            }
        }

        /// <summary>
        /// Same rules as the 2D version, drawing from the same counter, so 2D and 3D indices never
        /// collide within one Load.
        /// </summary>
        internal int AddTexture3DMapping(string uniformName) {
            TextureMapping tm;
            if (Texture3DMappings.TryGetValue(uniformName, out tm))
                return tm.EffectIndex;

            int unit = _textureUnitCount++;
            Texture3DMappings[uniformName] = new TextureMapping(uniformName, unit);
            return unit;
        }
    }
}
