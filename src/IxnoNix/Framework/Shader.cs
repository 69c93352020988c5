/*
 * Asset wrapping a shader created through App.Display from a file name, with an optional
 * compatible mode and parameters applied right after loading. In compatible mode a failed creation
 * is recorded in FailLoad and FailException instead of thrown, and every setter does nothing while
 * no shader exists. In normal mode creation errors propagate, and setters called without a shader
 * fail on the null reference. Params bundles a parameter name with up to four floats or a texture,
 * and SetParameter(Params) picks the matching call by how many values it holds.
 */
using System;
using System.Linq;
using IxnoNix.Core;

namespace IxnoNix.Framework {
    public class Shader : Asset, IShader {

        IShader mShader;
        String mFileName;
        bool mSafeMode;
        bool mUseInitialParams;
        Params[] mInitialParams = null;

        public bool FailLoad { get; private set; }
        public Exception FailException { get; private set; }

        public Shader(String aFileName) {
            mFileName = aFileName;
            Info = "Loaded from :" + aFileName;
        }

        /// <summary>
        /// A null params array disables initial parameters, while an explicit empty list still
        /// counts as having them, with none to apply.
        /// </summary>
        public Shader(String aFileName, Boolean aCompatibleMode, params Params[] aInitialParams)
        {
            if (aInitialParams != null) {
                mUseInitialParams = true;
                mInitialParams = aInitialParams;       
            }

            mFileName = aFileName;
            mSafeMode = aCompatibleMode;
            Info = "Loaded from :" + aFileName
                 + (mUseInitialParams ?
                      " whit " + mInitialParams.Length + "initial parameters."
                    : "whitout initial parameters.")
                 + " | CompatibleMode = " + aCompatibleMode;
        }

        /// <summary>
        /// Passes null so no initial parameters are used, then replaces the Info text built by the
        /// chained constructor.
        /// </summary>
        public Shader(String aFileName, Boolean aCompatibleMode) : this(aFileName, aCompatibleMode, null) {
            Info = "Loaded from :" + mFileName + " | CompatibleMode = " + aCompatibleMode;
        }

        /// <summary>
        /// Refuses a second load while a shader exists.
        /// </summary>
        protected override void OnLoad() {
            //Lanzar excepcion debido a que ya fue cargado
            if (mShader != null)
                throw new System.Exception("The Shader already has been loaded.");
            
            //Si se está cargando en modo seguro cargar con try/catch
            if (mSafeMode) {
                // Only compatible mode catches creation errors; the shader stays null and the
                // initial parameters are skipped.
                try {
                    mShader = App.Display.CreateShader(mFileName);
                }
                catch (Exception e) {
                    mShader = null;
                    FailLoad = true;
                    FailException = e;
                }
            }
            //Si se está cargando en modo normal cargar sin try/catch
            else {
                mShader = App.Display.CreateShader(mFileName);
            }

            if (FailLoad)
                return;

            //aplicar parametros establecidos desde el constructor
            if (mUseInitialParams) { 
                // Applies the constructor parameters in order through SetParameter(Params), so an
                // invalid entry throws during load.
                foreach (var initParam in mInitialParams) {
                    SetParameter(initParam);
                }
            }
        }

        /// <summary>
        /// Compatible mode tolerates a shader that never loaded, while normal mode expects one; the
        /// field is nulled either way so a later load can run.
        /// </summary>
        protected override void OnDispose() {
            //Eliminar de forma segura
            if (mSafeMode) {
                if (mShader != null)
                    mShader.Dispose();
            }
            //Eliminar de forma normal
            else {
                mShader.Dispose();
            }
            //Establecer a null para las comprobaciones de alto nivel
            mShader = null;
        }

        public IShader GetBaseShader() {
            return mShader;
        }


        public void SetParameter(String name, Vector2D vec2) {
            //Modo comprobación
            if (mShader == null && mSafeMode) 
                return;

            mShader.SetParameter(name, vec2.X, vec2.Y);
        }

        public void SetParameter(string name, Vector3D vec3) {
            //Modo comprobación
            if (mShader == null && mSafeMode) 
                return;

            mShader.SetParameter(name, vec3.X, vec3.Y, vec3.Z);
        }

        public void SetParameter(string name, IxnoNix.Core.Color c) {
            //Modo comprobación
            if (mShader == null && mSafeMode) 
                return;

            // Each byte channel of the color is converted with GetValueFromByte and sent as four
            // floats in R, G, B, A order.
            mShader.SetParameter(name, 
                IxnoNix.Core.MathBasics.GetValueFromByte(c.R),
                IxnoNix.Core.MathBasics.GetValueFromByte(c.G),
                IxnoNix.Core.MathBasics.GetValueFromByte(c.B),
                IxnoNix.Core.MathBasics.GetValueFromByte(c.A));
        }

        public void SetParameter(String name, float x, float y, float z, float w) {
            //Modo comprobación
            if (mShader == null && mSafeMode) 
                return;

            mShader.SetParameter(name, x, y, z, w);
        }

        public void SetTexture(String name, IBitmap texture){
            //Modo comprobación
            if (mShader == null && mSafeMode) 
                return;

            mShader.SetTexture(name, texture);
        }

        public void SetParameter(String name, float x, float y, float z) {
            //Modo comprobación
            if (mShader == null && mSafeMode) 
                return;

            mShader.SetParameter(name, x, y, z);
        }

        public void SetParameter(String name, float x, float y) {
            //Modo comprobación
            if (mShader == null && mSafeMode) return;

            mShader.SetParameter(name, x, y);
        }

        public void SetParameter(String name, float x) {
            //Modo comprobación
            if (mShader == null && mSafeMode) return;

            mShader.SetParameter(name, x);
        }

        /// <summary>
        /// Value counts of 1 to 4 choose the matching float overload, and values win over a
        /// texture. A texture Params has no values, so it reaches the texture branch, and a Params
        /// with neither, such as one created with no floats, throws.
        /// </summary>
        public void SetParameter(Params aParameters) {
            //Modo comprobación
            if (mShader == null && mSafeMode) 
                return;

            if (aParameters.ValueCount == 1) {
                mShader.SetParameter(
                    aParameters.Type,
                    aParameters.GetValue(0)
                );
            }
            else if (aParameters.ValueCount == 2) {
                mShader.SetParameter(
                    aParameters.Type,
                    aParameters.GetValue(0),
                    aParameters.GetValue(1)
                );
            }
            else if (aParameters.ValueCount == 3) {
                mShader.SetParameter(
                    aParameters.Type,
                    aParameters.GetValue(0),
                    aParameters.GetValue(1),
                    aParameters.GetValue(2)
                );
            }
            else if (aParameters.ValueCount == 4) {
                mShader.SetParameter(
                    aParameters.Type,
                    aParameters.GetValue(0),
                    aParameters.GetValue(1),
                    aParameters.GetValue(2),
                    aParameters.GetValue(3)
                );
            }
            else if (aParameters.GetTexture() != null) {
                mShader.SetTexture(
                    aParameters.Type,
                    aParameters.GetTexture()
                );
            }
            else {
                throw new Exception("Los parametros no tienen valores correctos.");
            }
        }

        /// <summary>
        /// Name of a shader parameter with either up to four float values or a texture.
        /// </summary>
        public struct Params{

            string mType;
            float[] mValues;
            IBitmap mTexture;

            public string Type { get { return mType; } }

            public int ValueCount { get { return mValues == null ? 0 : mValues.Length; } }
            public float GetValue(int index) {
                return mValues[index];
            }
            public IBitmap GetTexture() {
                return mTexture;
            }


            /// <summary>
            /// Keeps at most the first four values, e.g. five floats store only the first four; a
            /// null array throws at its Length.
            /// </summary>
            public void Set(string aType, params float[] aValues) {
                mType = aType;
                mValues = new float[Math.Min(4, aValues.Length)];

                for (int i = 0; i < mValues.Length; i++) {
                    mValues[i] = aValues[i];
                }
            }
            
            public static Params Create(string aType, params float[] aValues) {
                Params result = new Params();
                result.Set(aType, aValues);
                return result;
            }

            public static Params Create(string aType, ColorF aColor) {
                return Create(aType, aColor.R, aColor.G, aColor.B,aColor.A);
            }
            /// <summary>
            /// Converts through ColorF so the parameter gets four float channels in R, G, B, A
            /// order.
            /// </summary>
            public static Params Create(string aType, Color aColor) {
                ColorF asColorF = aColor.ToColorF();
                return Create(aType, asColorF);
            }

            /// <summary>
            /// Leaves the value array null so ValueCount is 0 and SetParameter(Params) takes the
            /// texture branch.
            /// </summary>
            public static Params Create(string aType, IBitmap aTexture) {
                return new Params() {
                    mType = aType, mTexture = aTexture
                };
            }
        }
    }
}
