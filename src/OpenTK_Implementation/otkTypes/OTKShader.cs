/*
 * Compiles one OpenGL shader, links it alone into its own program, and lets callers set float and
 * 2D-sampler uniforms by name. The constructor throws with the info log when compilation fails. It
 * then links a program and records each active uniform's location, type and size in mUniformData.
 * Each setter looks the name up there and rejects names that aren't active. The UniformInfo
 * helpers switch to this program, set the value and restore the program that was current before.
 * Dispose deletes the GL objects and clears the table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OpenTK.Graphics.OpenGL;
using IxnoNix.Core;
using IxnoNix.Framework;

namespace OpenTK_Implementation.otkTypes
{
    public class OTKShader : IShader
    {
        /// <summary>
        /// This is the GL program name: -1 before Init and after Dispose. Because it is internal,
        /// the rest of the assembly can read it.
        /// </summary>
        internal int mProgramId = -1;
        private int mShaderId = -1;
        private string mInfo = "";

        /// <summary>
        /// Holds the cached description of one active uniform. Validated is true only for entries
        /// built in FillUniformData, so the default value returned by a failed lookup reads false.
        /// </summary>
        struct UniformInfo
        {
            #region Data

            public int location;
            public ActiveUniformType type;
            public int size;
            public bool validated;

            #endregion

            #region Methods

            public void SetSampler2D(int aProgramId, int aTextureId)
            {
                // glUniform acts on the current program. Saving and restoring the current one lets
                // this program's uniform be set without changing what is in use.
                int last_program_id = GLHelper.GetProgramId();
                GLHelper.SetProgram(aProgramId);
                // The texture is bound on unit 1 and the sampler is pointed at unit 1. The active
                // unit is then set back to 0, so later texture binds elsewhere land on unit 0
                // again.
                GL.ActiveTexture(TextureUnit.Texture1);
                GL.BindTexture(TextureTarget.Texture2D, aTextureId);
                GL.Uniform1(location, 1);
                GLHelper.SetProgram(last_program_id);
                GL.ActiveTexture(TextureUnit.Texture0);
            }
            public void SetFloatVec4(int aProgramId, float v1, float v2, float v3, float v4)
            {
                int last_program_id = GLHelper.GetProgramId();
                GLHelper.SetProgram(aProgramId);
                GL.Uniform4(location, v1, v2, v3, v4);
                GLHelper.SetProgram(last_program_id);
            }
            public void SetFloatVec3(int aProgramId, float v1, float v2, float v3)
            {
                int last_program_id = GLHelper.GetProgramId();
                GLHelper.SetProgram(aProgramId);
                GL.Uniform3(location, v1, v2, v3);
                GLHelper.SetProgram(last_program_id);
            }
            public void SetFloatVec2(int aProgramId, float v1, float v2)
            {
                int last_program_id = GLHelper.GetProgramId();
                GLHelper.SetProgram(aProgramId);
                GL.Uniform2(location, v1, v2);
                GLHelper.SetProgram(last_program_id);
            }
            public void SetFloat(int aProgramId, float v)
            {
                int last_program_id = GLHelper.GetProgramId();
                GLHelper.SetProgram(aProgramId);
                GL.Uniform1(location, v);
                GLHelper.SetProgram(last_program_id);
            }

            #endregion
        }
        private readonly Dictionary<string, UniformInfo> mUniformData =
            new Dictionary<string, UniformInfo>();
        
        /// <summary>
        /// This name is used only in the compile report that is printed.
        /// </summary>
        private string mSourceName = "{from code directly}";

        public OTKShader(string aShaderCode, ShaderType aType, string aSource = null)
        {
            if(!string.IsNullOrEmpty(aSource))
            {
                mSourceName = aSource;
            }

            Init(aShaderCode, aType);
        }
        public static OTKShader FromFile(string aFile, ShaderType aType)
        {
            // Reads the file through PathIndexer and labels the shader with the file name alone,
            // without its directory.
            return new OTKShader(
                PathIndexer.ReadAllText(aFile),
                aType, Path.GetFileName(aFile));
        }
        private void Init(string aShaderCode, ShaderType aType)
        {
            // Compile the shader
            mShaderId = GL.CreateShader(aType);
            GL.ShaderSource(mShaderId, aShaderCode);
            GL.CompileShader(mShaderId);

            // Check compilation
            string info;
            // The log is read before the status check. A failed compile therefore throws with the
            // compiler's messages, while a successful compile with a non-empty log is only
            // printed.
            GL.GetShaderInfoLog(mShaderId, out info);
            int status_code;
            GL.GetShader(mShaderId, ShaderParameter.CompileStatus, out status_code);
            // CompileStatus is GL_TRUE (1) on success.
            if(status_code != 1)
                throw new ApplicationException(info);
            if(!string.IsNullOrEmpty(info))
                Console.WriteLine("Shader \"" + mSourceName + "\" report:\n" + info);

            // Create shader program
            mProgramId = GL.CreateProgram();
            GL.AttachShader(mProgramId, mShaderId);
            GL.LinkProgram(mProgramId);

            // Fill uniforms data
            FillUniformData();
        }

        private void FillUniformData()
        {
            // Get How many available uniforms
		    int items;
            // Uniforms the linker drops as unused are not active, so they never enter the table,
            // and setting them throws.
            GL.GetProgram(mProgramId, GetProgramParameterName.ActiveUniforms, out items);

            // Read every info about each uniform
            for(int i = 0; i < items; i++)
            {
			    int size;
                ActiveUniformType type;
			    string name = GL.GetActiveUniform(mProgramId,
				    i, out size, out type);
			    int location = GL.GetUniformLocation(mProgramId, name);
                mUniformData.Add(name,
                    new UniformInfo()
                    {
                        location = location,
                        size = size,
                        type = type,
                        validated = true,
                    });
            }
        }

        public IShader GetBaseShader()
        {
            return this;
        }

        /// <summary>
        /// Each SetParameter overload picks the GL call by argument count. Unlike SetTexture, it
        /// doesn't compare the recorded uniform type.
        /// </summary>
        public void SetParameter(string name, float x, float y, float z, float w)
        {
            AssertCorrectInfo(name).SetFloatVec4(mProgramId, x, y, z, w);
        }
        public void SetParameter(string name, float x, float y, float z)
        {
            AssertCorrectInfo(name).SetFloatVec3(mProgramId, x, y, z);
        }
        public void SetParameter(string name, float x, float y)
        {
            AssertCorrectInfo(name).SetFloatVec2(mProgramId, x, y);
        }
        public void SetParameter(string name, float x)
        {
            AssertCorrectInfo(name).SetFloat(mProgramId, x);
        }
        public void SetTexture(string name, IBitmap texture)
        {
            UniformInfo info = AssertCorrectInfo(name);
            if(info.type != ActiveUniformType.Sampler2D)
            {
                throw new ArgumentException("There's no Sampler2D parameter named \"" + name + "\"");
            }
            // Uses the GL texture Id of the bitmap's OTKTexture base.
            info.SetSampler2D(mProgramId, (texture.GetBaseBitmap() as OTKTexture).Id);
        }

        private UniformInfo AssertCorrectInfo(string name)
        {
            UniformInfo info;
            // A missing name leaves info at its default, whose validated field is false, so one
            // check covers unknown names.
            mUniformData.TryGetValue(name, out info);
            if (!info.validated)
            {
                throw new ArgumentException("There's no active parameter named \"" + name + "\"");
            }
            return info;
        }

        public void Dispose()
        {
            if(mProgramId != 0)
                GL.DeleteProgram(mProgramId);
            mProgramId = -1;
            if(mShaderId != 0)
                GL.DeleteShader(mShaderId);
            mShaderId = -1;

            // With the table empty, any later SetParameter or SetTexture call throws instead of
            // touching the deleted program.
            mUniformData.Clear();
        }
    }
}
