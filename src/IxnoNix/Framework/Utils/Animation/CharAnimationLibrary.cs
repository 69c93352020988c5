using System;
using System.Collections.Generic;
using System.Linq;
using IxnoNix.Core;
using System.Xml;
using System.Xml.Linq;
using System.Globalization;
namespace IxnoNix.Framework.Utils.Animation
{
    /// <summary>
    /// An asset that loads animations from XML. After loading, it either caches images of one
    /// sprite type from an ImageLibrary, or registers names with an IndexSource.
    /// </summary>
    public class CharAnimationLibrary : Asset
    {
        #region As Resource

        // La dictionary de animaciones
        private Dictionary<string, CharAnimation> mAnimations = new Dictionary<string, CharAnimation>();

        // ruta al xml
        private string mDescXmlPath = "";

        /// <summary>
        /// Crea una nueva Libreria de animaciones
        /// </summary>
        /// <param name="aXmlPath">La ruta al XML</param>
        public CharAnimationLibrary(string aXmlPath, ImageLibrary aImageLibrary = null, string aOptimizedSprType = null)
        {
            // With a null library, OnLoad skips the optimization step and uses the IndexSource
            // path instead. This constructor leaves that path empty as well.
            mOptimizedLib = aImageLibrary;
            mOptimizedSprType = aOptimizedSprType;
            mDescXmlPath = aXmlPath;
        }

        public CharAnimationLibrary(string aXmlPath, IndexSource aIndexSource)
        {
            mDescXmlPath = aXmlPath;
            mIndexSource = aIndexSource;
        }

        // la devuelve si la encuentra, sino devuelve null
        public CharAnimation TryGetAnim(string aAnimName)
        {
            // Returns null for an unknown name, while GetAnim throws KeyNotFoundException.
            if (HasAnim(aAnimName))
                return GetAnim(aAnimName);

            return null;
        }

        // obtiene una Animacion a partir de su nombre
        public CharAnimation GetAnim(string aAnimName)
        {
            return mAnimations[aAnimName];
        }

        /// <summary>
        /// Obtiene un enumerable con todas pero todas las animaciones que tiene la libreria
        /// </summary>
        public IEnumerable<KeyValuePair<string,CharAnimation>> GetAnims()
        {
            // Enumerates the live dictionary, so changing the library during enumeration throws
            // InvalidOperationException.
            foreach(KeyValuePair<string,CharAnimation> pair in mAnimations)
                yield return pair;
        }

        /// <summary>
        /// Ve si tiene las animaciones
        /// </summary>
        public bool HasAnim(string aAnimName)
        {
            return mAnimations.ContainsKey(aAnimName);
        }

        protected override void OnLoad()
        {
            XmlDocument descXml = PathIndexer.GetXml(PathIndexer.GetPath(mDescXmlPath, true));

            // carga la descripcion de animaciones
            LoadFromXml(descXml);

            // The image library path and the index path are exclusive. The index source is used
            // only when no library was given.
            if (mOptimizedLib != null)
            {
                if (mOptimizedLib.IsLoaded)
                {
                    Optimize(mOptimizedSprType, mOptimizedLib);
                }
                else
                {
                    // If the library is not loaded yet, optimization waits for its load event. The
                    // flag lets OnDispose unsubscribe.
                    mOptimizedLib.OnLoadEvent += OptimizedLib_OnLoadEvent;
                    mAddedEventToOptimize = true;                   
                }
            }
            else
            {
                // If the source is already closed, nothing is registered and every sprite keeps -1
                // indices.
                if (mIndexSource != null && !mIndexSource.IsClosed)
                {
                    foreach (KeyValuePair<string, CharAnimation> pair in mAnimations)
                    {
                        // add anim name
                        mIndexSource.AddName(pair.Key);

                        foreach (var frame in pair.Value.Frames)
                        {
                            foreach (var spr in frame.Sprites)
                            {
                                // add sprite type and image name for optimization
                                mIndexSource.AddName(spr.Type);
                                mIndexSource.AddName(spr.Image);
                            }

                            // tell frame it is already indexable
                            frame.Indexed = true;
                        }

                    }

                    // add close event
                    mIndexSource.AddCloseAction(OnIndexSourceClose);
                }
            }  
        }



        /// <summary>
        /// Runs when the index source closes. Only then do the names registered in OnLoad get their
        /// indices.
        /// </summary>
        void OnIndexSourceClose(IndexSource aSource)
        {
            // get indexed values into a fast acces array
            // combine every frame to get the indexed sprites (easier here tan on the OnLoad)
            mIndexedAnimations = aSource.GetIndexedValuesFrom(mAnimations);

            // set up frame sprite indices
            foreach (KeyValuePair<string, CharAnimation> pair in mAnimations)
            {
                foreach (var frame in pair.Value.Frames)
                {
                    foreach (var spr in frame.Sprites)
                    {
                        // update sprite indices
                        spr.IndexedImage = aSource.GetIndexByName(spr.Image);
                        spr.IndexedType = aSource.GetIndexByName(spr.Type);
                    }
                }
            }
        }

        void OptimizedLib_OnLoadEvent()
        {
            Optimize(mOptimizedSprType, mOptimizedLib);
        }

        /// <summary>
        /// Optimiza cada spritesheet con el especifico sprType
        /// </summary>
        public void Optimize(string aSprType, ImageLibrary aImgLib)
        {
            foreach (CharAnimation anim in mAnimations.Values)
            {
                anim.OptimizeFrames(aSprType, aImgLib);
            }
        }

        protected override void OnDispose()
        {
            foreach (var pair in mAnimations)
            {
                pair.Value.Dispose();
            }
            mAnimations.Clear();
            // Unsubscribes only if OnLoad actually subscribed.
            if (mAddedEventToOptimize)
            {
                mOptimizedLib.OnLoadEvent -= OptimizedLib_OnLoadEvent;
            }

            mAddedEventToOptimize = false;
        }
        #endregion

        private ImageLibrary mOptimizedLib;
        private string mOptimizedSprType;
        private bool mAddedEventToOptimize;
        private CharAnimation[] mIndexedAnimations;
        private IndexSource mIndexSource;

        /// <summary>
        /// Carga las animaciones desde un xml
        /// El enacabezados de la animacion es este:
        /// 
        /// <Animations>
        ///   <Animation name="dance" fps="14" loopIndex="0">
        ///     <Frame duration="80" priority="2" xDisplacement="0" yDisplacement="0">
        ///       <Sprite type="spr_char3" image="BIANKA_dance_01.0000" xOffset="-11" yOffset="-91" xScale="1" yScale="1" rotation="0" />
        ///       <Sprite type="spr_char2" image="BIANKA_dance_01.0000" xOffset="9" yOffset="-94" xScale="1" yScale="1" rotation="0" />
        ///       <Sprite type="spr_char" image="BIANKA_dance_01.0000" xOffset="-18" yOffset="-121" xScale="1" yScale="1" rotation="0" />
        ///       <Sprite type="spr_eye" image="BIANKA_dance_01.0000" xOffset="-11" yOffset="-91" xScale="1" yScale="1" rotation="0" />
        ///       <Sprite type="spr_eyebrow" image="BIANKA_dance_01.0000" xOffset="-11" yOffset="-91" xScale="1" yScale="1" rotation="0" />
        ///       <Sprite type="spr_mouth" image="BIANKA_dance_01.0000" xOffset="-11" yOffset="-91" xScale="1" yScale="1" rotation="0" />
        ///       <Sprite type="spr_tail" image="BIANKA_dance_01.0000" xOffset="-11" yOffset="-91" xScale="1" yScale="1" rotation="0" />
        ///       <RectElements type="1">
        ///         <Rect x="1526" y="0" width="321" height="405" />
        ///         <Rect x="1342" y="499" width="276" height="462" />
        ///       </RectElements>
        ///     </Frame>
        ///   </Animation>
        /// 
        /// </summary>
        /// <param name="sXml">El xml con la descripcion</param>
        private void LoadFromXml(XmlDocument sXml)
        {
            // Reads the first Animations element. Every child is read as an Animation and every
            // grandchild as a Frame, so a node without the expected attributes throws.
            XmlNode nAnimations = sXml.GetElementsByTagName("Animations")[0];

            // recorre las animaciones
            foreach (XmlNode xAnim in nAnimations)
            {
                string sAnimName  = xAnim.Attributes["name"         ].Value;
                int    nAnimFps   = int.Parse(xAnim.Attributes["fps"       ].Value);
                // loopIndex is required. A negative value makes Animator play the animation once.
                int    nAnimLoop  = int.Parse(xAnim.Attributes["loopIndex"].Value);

                CharAnimation oNewAnim = new CharAnimation();
                oNewAnim.Name      = sAnimName;
                oNewAnim.Fps       = nAnimFps;
                oNewAnim.LoopIndex = nAnimLoop;

                // recorre los frames de la animacion
                foreach (XmlNode xFrame in xAnim)
                {
                    // Frame Obj
                    CharAnimation.Frame frFrame = new CharAnimation.Frame();
                    frFrame.Duration       = int.Parse(xFrame.Attributes["duration"      ].Value);
                    frFrame.Priority       = int.Parse(xFrame.Attributes["priority"      ].Value);
                    frFrame.DisplacementX  = int.Parse(xFrame.Attributes["xDisplacement" ].Value);
                    frFrame.DisplacementY  = int.Parse(xFrame.Attributes["yDisplacement" ].Value);

                    foreach(XmlNode xSub in xFrame)
                    {
                        // Child elements with other names are ignored.
                        switch (xSub.Name)
                        {
                            case "Sprite":
                                CharAnimation.Frame.Sprite spr = new CharAnimation.Frame.Sprite();
                                spr.Type      = xSub.Attributes["type"     ].Value;
                                spr.Image     = xSub.Attributes["image"    ].Value;
                                spr.OffsetX   = int.Parse(xSub.Attributes["xOffset"].Value);
                                spr.OffsetY   = int.Parse(xSub.Attributes["yOffset"].Value);
                                // Floats are parsed with the invariant culture so "0.5" reads the
                                // same in every locale. int.Parse uses the current culture.
                                spr.ScaleX    = float.Parse(xSub.Attributes["xScale" ].Value, CultureInfo.InvariantCulture);
                                spr.ScaleY    = float.Parse(xSub.Attributes["yScale" ].Value, CultureInfo.InvariantCulture);
                                spr.Rotation  = float.Parse(xSub.Attributes["rotation"].Value, CultureInfo.InvariantCulture);
                                // alpha is optional and defaults to 1, meaning fully opaque.
                                if (xSub.Attributes["alpha"] != null)
                                {
                                    spr.Alpha = float.Parse(xSub.Attributes["alpha"].Value, CultureInfo.InvariantCulture);
                                }
                                else
                                    spr.Alpha = 1;
                                frFrame.Sprites.Add(spr);
                                break;
                            case "Flag":
                                frFrame.Flags.Add(xSub.Attributes["type"].Value);
                                break;
                            case "RectElements":
                                // One rectangle is made for each child node of RectElements.
                                Rectangle[] rects = new Rectangle[xSub.ChildNodes.Count];
                                for (int i = 0; i < rects.Count(); i++)
                                {
                                    Rectangle rect = Rectangle.Empty;
                                    rect.X      = int.Parse(xSub.ChildNodes[i].Attributes["x"     ].Value);
                                    rect.Y      = int.Parse(xSub.ChildNodes[i].Attributes["y"     ].Value);
                                    rect.Width  = int.Parse(xSub.ChildNodes[i].Attributes["width" ].Value);
                                    rect.Height = int.Parse(xSub.ChildNodes[i].Attributes["height"].Value);
                                    rects[i] = rect;
                                }
                                // Two RectElements with the same type in one frame make Add throw
                                // ArgumentException.
                                frFrame.Rects.Add(xSub.Attributes["type"].Value, rects);
                                break;
                        }
                    }
                    oNewAnim.FrameList.Add(frFrame);
                }

                // A duplicate animation name makes Add throw ArgumentException, and loading stops
                // there.
                mAnimations.Add(sAnimName, oNewAnim);
            }
        }
    }
}
