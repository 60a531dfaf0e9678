/*
 * Wraps one GLSL program for an effect and drives it through OpenGL via OpenTK. The constructor
 * compiles the vertex and fragment source on the GL thread and links them. Linking then enumerates
 * the active uniforms. Sampler uniforms are registered with the parent effect, which hands back
 * slot numbers used later by the texture-binding methods. Every other uniform becomes an
 * OpenGLEffectParameterImpl that uploads float arrays. Linking also builds a vertex-attribute
 * table from the fields of VertexDefaultLit, which Flush passes to the state manager after binding
 * the program.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using FENRELIX;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Game.Windows
{
    /// <summary>
    /// Only the constructor and Dispose route through OpenGLThreadHelper.ForceToGLThread; the other
    /// public methods call GL directly, so their callers must already be on the thread that owns
    /// the GL context.
    /// </summary>
    internal sealed class OpenGLEffectImpl : IDisposable
    {
        // List of the _active_ texture and 3D texture slots
        private readonly List<TextureMappingImpl> _textureMappings = new List<TextureMappingImpl>();
        /// <summary>
        /// Both lists are indexed by the slot number the parent effect returns for a sampler name,
        /// with null entries for slots this program does not sample.
        /// </summary>
        private readonly List<TextureMappingImpl> _texture3DMappings = new List<TextureMappingImpl>();

        private OpenGLEffect _parent;

        // Shaders
        private int _fragment;
        private int _vertex;
        private int _program;
        /// <summary>
        /// Index of this variant, copied into every parameter as UberParam.
        /// </summary>
        private int _uberIndex;
        /// <summary>
        /// Indexed by shader attribute location; entries whose offset stays -1 are locations no
        /// vertex field feeds. Null before linking and after UnlinkShader.
        /// </summary>
        private OpenGLStateManager.VertexAttribs[] vertexAttribs;
        /// <summary>
        /// Zero means no layout has been built; SetupVertexAttribs asserts that a built layout
        /// never hashes to zero.
        /// </summary>
        private int vertexAttribsHash;

        public string Name {get; private set;}
        public bool IsDisposed { get; private set; }
        public bool Uses3DCamera { get; private set; }
        public bool UsesCameraCenter { get; private set; }
        public bool Needs2DProjection { get; private set; }
        public bool NeedsLightData { get; private set; }

        // Mapping of parameter names to actual shader variables
        public List<OpenGLEffectParameterImpl> ParametersList { get; private set; }
        /// <summary>
        /// Holds the same objects as ParametersList, keyed by uniform name with any trailing "[0]"
        /// removed.
        /// </summary>
        public Dictionary<string, OpenGLEffectParameterImpl> Parameters { get; private set; }

        public OpenGLEffectImpl(OpenGLEffect parent, string name, string vertexSource, string fragmentSource, int index)
        {
            Name = name;
            _parent = parent;
            _uberIndex = index;
            // -1 means no GL program exists yet; LinkShader creates one when it sees this value.
            _program = -1;
            Parameters = new Dictionary<string, OpenGLEffectParameterImpl>();
            ParametersList = new List<OpenGLEffectParameterImpl>();
            // Compile and link errors are thrown from inside this delegate, so the constructor
            // fails with the GL error text.
            OpenGLThreadHelper.ForceToGLThread( () => {
                if(_program != -1 )
                {
                    UnlinkShader();
                }
                _vertex = CompileShaderFromSource(Name, vertexSource, ShaderType.VertexShader);
                _fragment = CompileShaderFromSource(Name, fragmentSource, ShaderType.FragmentShader);
                LinkShader();
            } );
        }

        public void Dispose()
        {
            // Repeated calls return at once, so GL objects are deleted only the first time.
            if (IsDisposed)
                return;

            OpenGLThreadHelper.ForceToGLThread(() => {
                // Each shader is detached before it is deleted, because GL only flags an attached
                // shader for deletion and frees it once it is detached.
                if (_fragment >= 0)
                {
                    if (_program >= 0)
                        GL.DetachShader(_program, _fragment);
                    GL.DeleteShader(_fragment);
                    _fragment = -1;
                }

                if (_vertex >= 0)
                {
                    if(_program >= 0)
                        GL.DetachShader(_program, _vertex);
                    GL.DeleteShader(_vertex);
                    _vertex = -1;
                }

                if (_program >= 0)
                {
                    // The program is deleted after both shaders are gone, and every handle is
                    // reset to -1 so later checks treat it as absent.
                    GL.DeleteProgram( _program );
                    _program = -1;
                }
            } );

            // Set after the GL-thread call returns, so the object counts as disposed only after
            // the cleanup has been requested.
            IsDisposed = true;
        }

        public static int CompileShaderFromSource(string filename, string source, ShaderType shaderType)
        {
            // Only the two stages this class links are accepted.
            Assert.That(shaderType == ShaderType.VertexShader || shaderType == ShaderType.FragmentShader,"Invalid shader type: {0}", shaderType);

            int shaderId = GL.CreateShader(shaderType);
            // glCreateShader returns 0 when it cannot create an object, so the source is included
            // in the message.
            if (shaderId == 0)
                throw new Exception("Unable to create shader: " + source);

            OpenGLHelper.ShaderSource(shaderId, source);
            GL.CompileShader(shaderId);
            
            System.Diagnostics.Trace.WriteLine("Compile " + shaderType + " " + filename);
            int params_retval = 0;

            // A compile status of 0 means the compile failed; the shader object is not returned in
            // that case.
            GL.GetShader(shaderId, ShaderParameter.CompileStatus, out params_retval);

            if (params_retval == 0)
            {
                System.Diagnostics.Trace.WriteLine("Shader compilation failed for " + filename);
                string error = "Shader error in " + shaderType + " " + filename + "\n\n";

                string glslError = OpenGLHelper.GetShaderInfoLog(shaderId);
                if (glslError != "")
                {
                    System.Diagnostics.Trace.WriteLine(
                        string.Format("{0} Shader compilation failed:\n{1}\n{2}",
                            shaderType == ShaderType.VertexShader ? "Vertex" : "Fragment",
                            filename, glslError));

                    System.Diagnostics.Trace.WriteLine(source);

                    // split into lines and keep the first non-empty ones
                    var errorLines = glslError.Split(new string[] {"\r\n", "\n"}, StringSplitOptions.None);
                    if (errorLines != null)
                    {
                        for (int i = 0; i < 16 && i < errorLines.Length; ++i)
                        {
                            string line = errorLines[i].Trim();
                            if (line.Length > 0)
                            {
                                // The untrimmed line is appended; trimming is used only for the
                                // emptiness test.
                                error += errorLines[i];
                                error += Environment.NewLine;
                            }
                        }
                    }
                }

                throw new Exception(error);
            }

            // A successful compile can still leave warnings in the info log, so they are traced.
            string infoLog = OpenGLHelper.GetShaderInfoLog(shaderId);

            if (!string.IsNullOrEmpty(infoLog))
            {
                System.Diagnostics.Trace.WriteLine(infoLog);
            }

            return shaderId;
        }

        public void UnlinkShader()
        {
            // Valid only after a program exists, that is, after a successful constructor.
            Assert.That(_program >= 0, "Unitialized shader program {0}", _program);

            // Clearing the layout and the parameter tables lets the next LinkShader rebuild them
            // from the new program.
            vertexAttribs = null;
            vertexAttribsHash = 0;
            
            ParametersList.Clear();
            Parameters.Clear();
            
            // After this, both shader handles are -1, so LinkShader's assertions require new
            // shaders to be compiled before relinking.
            if (_vertex >= 0)
            {
                GL.DetachShader(_program, _vertex);
                _vertex = -1;
            }

            if (_fragment >= 0)
            {
                GL.DetachShader(_program, _fragment);
                GL.DeleteShader(_fragment);
                _fragment = -1;
            }
        }

        private void LinkShader()
        {
            // The program object is reused across relinks and created only on first use.
            if (_program == -1)
                _program = GL.CreateProgram();

            Assert.That(_vertex >= 0,"invalid vertex shader: {0}", _vertex);
            Assert.That(_fragment >= 0, "invalid fragment shader {0}",_fragment );

            GL.AttachShader(_program,_vertex);
            GL.AttachShader(_program,_fragment);

            GL.LinkProgram(_program);

            int linkStatus;
            GL.GetProgram(_program, GetProgramParameterName.LinkStatus, out linkStatus);
            // A failed link throws with the program info log, before any uniforms are read.
            if (linkStatus == 0)
                throw new Exception("Shader link error in " + Name + "\n\n" + GL.GetProgramInfoLog(_program));

            // Uniform and attribute locations exist only after a successful link, so parameter
            // discovery must follow it.
            InitShaderParameters();
        }

        private int GetAttribLoc(string name, bool log)
        {
            // GL returns -1 for a name that is not an active attribute, for example an input the
            // compiler removed as unused.
            int loc = GL.GetAttribLocation(_program, name );
            if (log && loc >=0 )
                Log.Info("    Found Attrib {0} got index {1}", name,loc );
            return loc;
        }

        /// <summary>
        /// Runs two passes over the public instance fields of VertexDefaultLit. The first pass
        /// finds the highest attribute location to size the table. The second fills each location
        /// with that field's layout. If fields resolve to locations 0 and 2, the table has 3
        /// entries and entry 1 keeps offset -1. If none resolve, maxAttrib stays -1 and the table
        /// is empty.
        /// </summary>
        private void SetupVertexAttribs()
        {
            int maxAttrib = -1;
            var fields = typeof(VertexDefaultLit).GetFields(BindingFlags.Instance | BindingFlags.Public);
            foreach (var field in fields)
            {
                string name,altName;
                VertexField.GetFieldAttribName(field, out name, out altName);
                Assert.That(name != null, "no attribute name associated with {0}", field.Name);

                int attribId = GetAttribLoc(name,true);
                // The alternate attribute name is tried only when the primary one is not active in
                // this program.
                if (attribId < 0 && altName != null)
                    attribId = GetAttribLoc(altName,true);
                maxAttrib = Math.Max(attribId,maxAttrib);
            }
            vertexAttribs = new OpenGLStateManager.VertexAttribs[maxAttrib+1];
            for (int i = 0; i <= maxAttrib; i++)
            {
                vertexAttribs[i].offset = -1;
            }

            foreach (var field in fields)
            {
                string name,altName;
                VertexField.GetFieldAttribName(field, out name, out altName);
                Assert.That(name != null, "no attribute name associated with {0}", field.Name);

                int attribId = GetAttribLoc(name, false);
                if (attribId < 0 && altName != null)
                    attribId = GetAttribLoc(altName, false);

                // Byte offset of the field within the struct's marshaled layout. The state manager
                // uses it as the attribute's offset within each vertex.
                int offset = (int)Marshal.OffsetOf(typeof(VertexDefaultLit), field.Name);
                int size;
                VertexAttribPointerType type;
                bool doNormalize;
                field.GetFieldGLData(out size,out type, out doNormalize);
                // Fields that this program does not read leave their slot untouched.
                if( attribId >= 0 )
                    vertexAttribs[attribId] = new OpenGLStateManager.VertexAttribs(offset, size, type, doNormalize);
            }

            vertexAttribsHash = OpenGLStateManager.VertexAttribs.HashArray(vertexAttribs);
            Assert.That(vertexAttribsHash != 0, "Hash of 0 in vertex attribs", "Shader: {0} attribs len: {1}", Name, vertexAttribs.Length );
        }

        private void InitShaderParameters()
        {
            int paramCount = 0;

            ParametersList.Clear();
            Parameters.Clear();

            // Gets the number of active uniforms; each is then queried by its index from 0 up to
            // that count.
            GL.GetProgram(_program,GetProgramParameterName.ActiveUniforms, out paramCount );
            
            var nameBuffer = new System.Text.StringBuilder( 100 );
            System.Diagnostics.Trace.WriteLine("Enumerating shader " + Name);

            for (int i = 0; i < paramCount; ++i )
            {
                // The buffer is reused, so it must be emptied before each query.
                nameBuffer.Length = 0;
                int actualLength;
                int size;
                ActiveUniformType type;
                // The out parameter size is the uniform's array length, or 1 for a non-array, and
                // becomes ElementCount.
                GL.GetActiveUniform(_program, i, 100, out actualLength, out size, out type, nameBuffer);
                string name = nameBuffer.ToString();
                var uniLoc = GL.GetUniformLocation(_program, name);

                System.Diagnostics.Trace.WriteLine(string.Format("    Found uniform {0} of type {1} at {2}", name, type, uniLoc));

                if (type == ActiveUniformType.Sampler2D)
                {
                    AddTextureMapping(name, uniLoc);
                }
                else if (type == ActiveUniformType.Sampler3D)
                {
                    AddTexture3DMapping(name, uniLoc);
                }
                else
                {
                    // The parameter constructor throws for types other than float, vec2 to vec4,
                    // mat3 and mat4, so such a uniform makes linking fail. Dictionary.Add also
                    // throws if a name repeats.
                    var pi = new OpenGLEffectParameterImpl(name, uniLoc, type, size, _uberIndex);
                    ParametersList.Add(pi);
                    Parameters.Add(pi.Name, pi);
                }                
            }

            // Ordinal sort keeps the order of ParametersList independent of the order in which GL
            // reports uniforms.
            ParametersList.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.Ordinal));

            // Each flag is true only when the program has that uniform active; unused uniforms
            // removed by the compiler leave it false.
            Needs2DProjection = Parameters.ContainsKey("u_projScaleShift");
            NeedsLightData = Parameters.ContainsKey("u_LightData");
            UsesCameraCenter = Parameters.ContainsKey("u_cameraCenter");
            Uses3DCamera = Parameters.ContainsKey("u_modelView");

            SetupVertexAttribs();

            // glUniform writes to the current program, so this program must be bound before the
            // sampler units are assigned.
            OpenGLStateManager.UseProgram(_program);

            foreach (TextureMappingImpl texMapping in _textureMappings)
            {
                // Null entries are padding for slots this program does not use.
                if (texMapping == null)
                    continue;
                // Points each sampler uniform at the texture unit numbered by its ResourceIndex,
                // which the bind methods later activate.
                GL.Uniform1(texMapping.UniformLocation, texMapping.ResourceIndex);
            }

            foreach (TextureMappingImpl texMapping in _texture3DMappings)
            {
                if (texMapping == null)
                    continue;
                GL.Uniform1(texMapping.UniformLocation, texMapping.ResourceIndex);
            }
        }

        private void AddTextureMapping(string uniformName, int uniformLocation)
        {
            // The parent returns the slot number for this sampler name, and this program stores
            // its mapping at that index.
            int mapping = _parent.AddTextureMapping(uniformName);

            // Pads with nulls until the slot exists. For example, with a count of 1 and a slot of
            // 3, three nulls are added and entries 1 and 2 stay null.
            while (mapping >= _textureMappings.Count)
                _textureMappings.Add(null);

            _textureMappings[mapping] = new TextureMappingImpl(uniformName, uniformLocation, mapping);
        }

        private void AddTexture3DMapping(string uniformName, int uniformLocation)
        {
            int mapping = _parent.AddTexture3DMapping(uniformName);

            while (mapping >= _texture3DMappings.Count)
                _texture3DMappings.Add(null);

            _texture3DMappings[mapping] = new TextureMappingImpl(uniformName, uniformLocation, mapping);
        }

        /// <summary>
        /// Binds this program, then applies the vertex layout for the vertices at vertPtr. The hash
        /// is passed along with the layout table.
        /// </summary>
        public void Flush(IntPtr vertPtr)
        {
            OpenGLStateManager.UseProgram(_program);
            OpenGLStateManager.ApplyVertexSettings(vertPtr, vertexAttribs, vertexAttribsHash);
        }

        /// <summary>
        /// parentIndex is the parent's slot number. Slots beyond this program's list, or null ones,
        /// are samplers it does not use, so nothing is bound. The caller tracks the active unit in
        /// activeTexture across calls.
        /// </summary>
        public void ApplyTextureMapping(int parentIndex, int assignedTexture, ref int activeTexture)
        {
            if (parentIndex >= _textureMappings.Count)
                return;

            TextureMappingImpl impl = _textureMappings[parentIndex];
            if (impl == null)
                return;
            
            Assert.That(impl.ResourceIndex >= 0, "Invalid resource index {0} in {1} for ", impl.ResourceIndex, Name, impl.Name);

            // Only switch texture unit if not already active
            if (impl.ResourceIndex != activeTexture)
            {
                // For example, a ResourceIndex of 2 with activeTexture 0 selects unit Texture0+2
                // and sets activeTexture to 2, so a following call for the same unit skips this
                // switch.
                GL.ActiveTexture(TextureUnit.Texture0 + impl.ResourceIndex);
                activeTexture = impl.ResourceIndex;
            }
            // Binds to whichever unit is active, which now matches this sampler.
            GL.BindTexture(TextureTarget.Texture2D, assignedTexture);
        }

        /// <summary>
        /// Same as ApplyTextureMapping, but it reads the 3D slot list and binds to the Texture3D
        /// target.
        /// </summary>
        public void ApplyTexture3DMapping(int parentIndex, int assignedTexture, ref int activeTexture)
        {
            if (parentIndex >= _texture3DMappings.Count)
                return;

            TextureMappingImpl impl = _texture3DMappings[parentIndex];
            if (impl == null)
                return;

            Assert.That(impl.ResourceIndex >= 0, "Invalid resource index {0} in {1} for ", impl.ResourceIndex, Name, impl.Name);


            // Only switch texture unit if not already active
            if (impl.ResourceIndex != activeTexture)
            {
                GL.ActiveTexture(TextureUnit.Texture0 + impl.ResourceIndex);
                activeTexture = impl.ResourceIndex;
            }

            GL.BindTexture(TextureTarget.Texture3D, assignedTexture);
        }
    }

    /// <summary>
    /// Describes one non-sampler uniform: its location, its float layout, and how to upload it.
    /// </summary>
    internal sealed class OpenGLEffectParameterImpl
    {
        public string Name {get; private set;}
        public int ElementCount {get; private set;}
        public int UberParam {get; private set;}
        public int ElementSize {get; private set;}
        public ActiveUniformType UniformType { get; private set; }
        /// <summary>
        /// Only this property has a public setter, so callers can change the location after
        /// construction.
        /// </summary>
        public int UniformLocation { get; set; }

        /// <summary>
        /// Number of floats one full upload needs. For example, a mat4[2] has ElementSize 16 and
        /// ElementCount 2, giving 32.
        /// </summary>
        public int TotalSize { get { return this.ElementSize * this.ElementCount; }}

        public OpenGLEffectParameterImpl(string paramName, int uniformLocation, ActiveUniformType uniformType, int elementCount, int uberParam)
        {
            this.UniformType = uniformType;
            this.ElementCount = elementCount;
            this.UberParam = uberParam;
            this.UniformLocation = uniformLocation;

            // the "[0]" comes from GL, not us
            if (paramName.EndsWith("[0]"))
                paramName = paramName.Remove(paramName.Length - 3);
            // For example, "u_bones[0]" is stored as "u_bones", which is the key used in the
            // Parameters lookup.
            this.Name = paramName;

            // ElementSize counts floats per element. Any type other than these float types throws
            // here.
            switch (this.UniformType)
            {
                case ActiveUniformType.Float:
                    this.ElementSize = 1;
                    break;
                case ActiveUniformType.FloatVec2:
                    this.ElementSize = 2;
                    break;
                case ActiveUniformType.FloatVec3:
                    this.ElementSize = 3;
                    break;
                case ActiveUniformType.FloatVec4:
                    this.ElementSize = 4;
                    break;
                case ActiveUniformType.FloatMat4:
                    this.ElementSize = 16;
                    break;
                case ActiveUniformType.FloatMat3:
                    this.ElementSize = 9;
                    break;
                default:
                    throw new Exception("Unsupported uniform type: " + this.UniformType );
            }
        }

        public void ApplyValues(float[] values)
        {            
            // Passing more floats than needed is allowed; extra floats are ignored.
            Assert.That(values.Length >= this.TotalSize, "array {0} is too small {1} < {2}", this.Name, values.Length, TotalSize);

            switch (this.UniformType)
            {
                case ActiveUniformType.Float:
                    // A single element uses the scalar overload with individual values. Arrays
                    // pass ElementCount together with the whole array, so GL reads ElementCount
                    // times ElementSize floats.
                    if (ElementCount <= 1)
                        GL.Uniform1(this.UniformLocation, values[0]);
                    else
                        GL.Uniform1(this.UniformLocation, ElementCount, values);
                    break;
                case ActiveUniformType.FloatVec2:
                    if (this.ElementCount <= 1)
                        GL.Uniform2(this.UniformLocation, values[0], values[1]);
                    else
                        GL.Uniform2(this.UniformLocation, ElementCount, values);
                    break;
                case ActiveUniformType.FloatVec3:
                    if (this.ElementCount <= 1)
                        GL.Uniform3(this.UniformLocation, values[0], values[1], values[2]);
                    else
                        GL.Uniform3(this.UniformLocation, ElementCount, values);
                    break;
                case ActiveUniformType.FloatVec4:
                    if (this.ElementCount <= 1)
                        GL.Uniform4(this.UniformLocation, values[0], values[1], values[2], values[3]);
                    else
                        GL.Uniform4(this.UniformLocation, ElementCount, values);
                    break;
                case ActiveUniformType.FloatMat4:
                    // Matrices always use the count form. The transpose flag is false, so values
                    // must already be in column-major order.
                    GL.UniformMatrix4(this.UniformLocation, ElementCount, false, values);
                    break;
                case ActiveUniformType.FloatMat3:
                    GL.UniformMatrix3(this.UniformLocation, ElementCount, false, values);
                    break;
                 // Unreachable for objects built by the constructor, which throws on these types
                 // first.
                 default:
                    throw new Exception("Unsupported uniform type: " + this.UniformType);
            }
        }
    }
}
