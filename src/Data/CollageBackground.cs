/*
 * A layered background assembled from placed objects. CollageBackground holds an ordered list of
 * layers, each holding ObjectInstances that point at shared samples (image, animation, particle
 * effect or custom paint) looked up by name in dictionaries passed in by the caller. Draw walks
 * layers and then instances in list order. Each instance turns its offset into a screen position
 * by subtracting the camera scaled by its parallax and adding its group's offsets, applies group
 * visibility, alpha, tint and its shader, and lets the sample paint. Save and load go through XML.
 * Optimize must run after loading or editing instances so that Update advances the right samples.
 */
using System.Collections.Generic;
using System.Xml;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using System.Linq;
using System.Globalization;


namespace BeatEmUpGame.Data
{
    /// <summary>
    /// Owns the layers, the shared sample and shader lookups, and the group control array that
    /// instances bind to by index. Instances keep a back reference to it so they can read
    /// GroupControls and Version.
    /// </summary>
    public class CollageBackground
    {
        /// <summary>
        /// Layers in the order Draw visits them and CreateXML writes them.
        /// </summary>
        private List<Layer> mLayers;
        private Dictionary<string, CollageBackground.IObjectSample> mSamples;
        /// <summary>
        /// Samples referenced by at least one instance as of the last Optimize, each listed once
        /// however many instances share it.
        /// </summary>
        private List<CollageBackground.IObjectSample> mUsedSamples;
        /// <summary>
        /// Used samples whose IsUpdateable is true. Update walks this list, so a sample shared by
        /// many instances is advanced once per Update call, not once per instance.
        /// </summary>
        private List<CollageBackground.IObjectSample> mUpdateableSamples;
        /// <summary>
        /// Used samples whose UseEvents is true, filled by Optimize alongside the other two lists.
        /// </summary>
        private List<CollageBackground.IObjectSample> mEventSamples;
        private Dictionary<string, IxnoNix.Framework.Shader> mShaders;
        /// <summary>
        /// Format marker read by ObjectInstance.ApplyXMLElement while layers load: -1 selects the
        /// legacy float parsing. ApplyXML sets it to 1 once parsing is done, and CreateXML writes
        /// it to the root.
        /// </summary>
        public int Version = 0;
        /// <summary>
        /// Starts at twice the camera width by the camera height; ApplyXML replaces width and
        /// height from the size attribute.
        /// </summary>
        public IxnoNix.Core.Rectangle Bounds;
        public IxnoNix.Core.Coord2D ScreenSize;
        /// <summary>
        /// Kept equal to mLayers.Count by the constructor and ApplyXML.
        /// </summary>
        public int LayerCount { get; private set; }

        /// <summary>
        /// Indexes the list directly; an index outside 0..LayerCount-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public Layer GetLayer(int aIndex)
        {
            return mLayers[aIndex];
        }

        /// <summary>
        /// Fixed-size array created once in the constructor. Instances bound to the same index
        /// share one GroupControl object, so changing its fields moves, tints or hides all of them
        /// together.
        /// </summary>
        public CollageBackground.GroupControl[] GroupControls { get; private set; }

        /// <summary>
        /// Snapshot of the sample provider's keys taken in the constructor; keys added to the
        /// provider later do not appear here.
        /// </summary>
        public List<string> EditorNames { get; private set; }
        public List<string> EditorShaderNames { get; private set; }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown name; GetSampleSafe returns null instead.
        /// </summary>
        public CollageBackground.IObjectSample GetSample(string aName)
        {
            return mSamples[aName];
        }

        /// <summary>
        /// Null or empty means no shader and yields null; any other name must be a key of the
        /// provider or the dictionary indexer throws.
        /// </summary>
        public IxnoNix.Framework.Shader GetShader(string aName)
        {
            if (aName == null || aName == "")
            {
                return null;
            }
            return mShaders[aName];
        }

        /// <summary>
        /// TryGetValue leaves result null when the name is missing, so callers get null rather than
        /// an exception.
        /// </summary>
        public CollageBackground.IObjectSample GetSampleSafe(string aName)
        {
            CollageBackground.IObjectSample result = null;
            mSamples.TryGetValue(aName, out result);
            return result;
        }

        /// <summary>
        /// Builds one empty layer per name in the given order, then stores the provider
        /// dictionaries themselves, so later lookups see whatever they hold at that time. A 320 by
        /// 180 camera gives Bounds of 640 by 180 and ScreenSize of 320 by 180.
        /// </summary>
        public CollageBackground(string[] aLayerNames, int aCameraWidth, int aCameraHeight, Dictionary<string, CollageBackground.IObjectSample> aSampleProvider, Dictionary<string, IxnoNix.Framework.Shader> aShaderProvider, int aGroupAmount)
        {
            this.mLayers = new List<Layer>();
            this.LayerCount = aLayerNames.Length;
            for (int i = 0; i < this.LayerCount; i++)
            {
                // Each layer gets the same provider for InsertInstance and this background as
                // owner, which its instances need for group binding and version checks.
                this.mLayers.Add(new Layer(aSampleProvider, this)
                {
                    Name = aLayerNames[i]
                });
            }
            this.Bounds = new IxnoNix.Core.Rectangle(0, 0, aCameraWidth * 2, aCameraHeight);
            this.mSamples = aSampleProvider;
            this.mShaders = aShaderProvider;
            this.mUsedSamples = new List<CollageBackground.IObjectSample>();
            this.mUpdateableSamples = new List<CollageBackground.IObjectSample>();
            this.mEventSamples = new List<CollageBackground.IObjectSample>();
            this.ScreenSize = new IxnoNix.Core.Coord2D(aCameraWidth, aCameraHeight);
            this.EditorNames = new List<string>(aSampleProvider.Keys);
            this.EditorShaderNames = new List<string>(aShaderProvider.Keys);
            // With aGroupAmount of 0 the array is empty, and every GroupIndex setter then leaves
            // GroupControl null, so no group effects apply.
            this.GroupControls = new CollageBackground.GroupControl[aGroupAmount];
            for (int j = 0; j < aGroupAmount; j++)
            {
                this.GroupControls[j] = new CollageBackground.GroupControl();
            }
        }

        /// <summary>
        /// Rebuilds the used, updateable and event sample lists from the instances currently in the
        /// layers. Every provider sample's UsageCount is first reset to 0, then each instance bumps
        /// its sample's count.
        /// </summary>
        public void Optimize()
        {
            foreach (CollageBackground.Layer current in this.mLayers)
            {
                current.Optimize();
            }
            this.mUsedSamples.Clear();
            this.mUpdateableSamples.Clear();
            this.mEventSamples.Clear();
            // Resetting every provider sample, not just previously used ones, makes UsageCount
            // reflect the current instances only; a sample no longer placed ends at 0.
            foreach (var current2 in this.mSamples)
            {
                current2.Value.UsageCount = 0;
            }
            foreach (CollageBackground.Layer current3 in this.mLayers)
            {
                foreach (CollageBackground.ObjectInstance current4 in current3.GetInstances())
                {
                    current4.Sample.UsageCount++;
                    // A count of exactly 1 marks the first instance seen for this sample, which is
                    // why each sample enters the lists once. For three instances of one sample the
                    // count ends at 3 with a single list entry.
                    if (current4.Sample.UsageCount == 1)
                    {
                        this.mUsedSamples.Add(current4.Sample);
                        if (current4.Sample.IsUpdateable)
                        {
                            this.mUpdateableSamples.Add(current4.Sample);
                        }
                        if (current4.Sample.UseEvents)
                        {
                            this.mEventSamples.Add(current4.Sample);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Advances only the samples gathered by the last Optimize. A sample placed through
        /// InsertInstance or loaded layers is not advanced until Optimize runs again.
        /// </summary>
        public void Update(float aDelta)
        {
            foreach (CollageBackground.IObjectSample current in this.mUpdateableSamples)
            {
                current.Update(aDelta);
            }
        }

        /// <summary>
        /// Draws layers in list order; each layer draws its instances in list order and resets the
        /// shader afterwards.
        /// </summary>
        public void Draw(IxnoNix.Framework.Utils.Painter g, IxnoNix.Core.Coord2D aCamera, float aAlpha, float aTimeValue)
        {
            foreach (CollageBackground.Layer current in this.mLayers)
            {
                current.Draw(g, aCamera, aAlpha, aTimeValue);
            }
        }

        /// <summary>
        /// Root carries size as "width,height" and the version; layers become children in list
        /// order, which ApplyXML reads back in the same order.
        /// </summary>
        public XmlDocument CreateXML()
        {
            XmlDocument xml = new XmlDocument();
            XmlElement rootElement = xml.CreateElement("CollageBackground");
            rootElement.SetAttribute("size", this.Bounds.Width + "," + this.Bounds.Height);
            rootElement.SetAttribute("version", this.Version.ToString());
            foreach (CollageBackground.Layer current in this.mLayers)
            {
                rootElement.AppendChild(current.CreateXMLElement(xml));
            }
            xml.AppendChild(rootElement);
            return xml;
        }

        /// <summary>
        /// Replaces the layers with those in the document. Version is settled before the layers
        /// parse because each instance reads it to choose legacy or current attribute formats.
        /// </summary>
        public void ApplyXML(XmlDocument xml)
        {
            XmlNode rootNode = xml.SelectSingleNode("CollageBackground");
            // Both parts must be integers; a size without a comma leaves array with one entry and
            // indexing array[1] throws.
            string[] array = rootNode.Attributes["size"].Value.Split(',');
            this.Bounds.Width = int.Parse(array[0]);
            this.Bounds.Height = int.Parse(array[1]);
            XmlAttribute versionAttribute = rootNode.Attributes["version"];
            // -1 stays when the attribute is absent. When it is present but not an integer,
            // int.TryParse writes 0, which selects the current format, not the legacy one.
            this.Version = -1;
            if (versionAttribute != null)
            {
                int.TryParse(versionAttribute.Value, out this.Version);
            }
            // Existing layers and their instances are discarded before the parsed ones are added.
            this.mLayers.Clear();
            foreach (XmlElement layerNode in rootNode.SelectNodes("Layer"))
            {
                CollageBackground.Layer layer = new CollageBackground.Layer(this.mSamples, this);
                layer.ApplyXMLElement(layerNode, this.mSamples, this.mShaders);
                this.mLayers.Add(layer);
            }
            this.LayerCount = this.mLayers.Count;
            // Set after all layers parsed, so a legacy document saved again is written with
            // version 1.
            this.Version = 1;
            // Rebuilds the sample lists so Update advances samples of the loaded instances.
            this.Optimize();
        }
      
        /// <summary>
        /// An ordered list of instances plus editing helpers; list order is draw order and save
        /// order.
        /// </summary>
        public class Layer
        {
            /// <summary>
            /// Used only by InsertInstance to resolve a type name to a sample.
            /// </summary>
            private Dictionary<string, CollageBackground.IObjectSample> mProvider;
            private List<CollageBackground.ObjectInstance> mInstances;
            private CollageBackground mBackground;
            public string Name { get; set; }
            public IxnoNix.Core.Coord2D ZoneBlockSize { get; private set; }
            public float MaxParallax { get; private set; }
            public class ScrollZone
            {
                public CollageBackground.IObjectSample[] UpdateableObjects { get; private set; }
                public CollageBackground.ObjectInstance[] DrawInstances { get; private set; }
            }


            /// <summary>
            /// Name stays "?" until set by the caller or ApplyXMLElement.
            /// </summary>
            public Layer(Dictionary<string, CollageBackground.IObjectSample> aSampleProvider, CollageBackground aOwner)
            {
                this.mBackground = aOwner;
                this.mProvider = aSampleProvider;
                this.mInstances = new List<CollageBackground.ObjectInstance>();
                this.Name = "?";
            }

            /// <summary>
            /// Exchanges two list positions, which swaps their draw order; both indices must be
            /// valid.
            /// </summary>
            public void SwapInstances(int a, int b)
            {
                var t = this.mInstances[a];
                var t2 = this.mInstances[b];
                this.mInstances[a] = t2;
                this.mInstances[b] = t;
            }

            public int GetInstanceCount()
            {
                return this.mInstances.Count;
            }

            public CollageBackground.ObjectInstance GetInstance(int aIndex)
            {
                return this.mInstances[aIndex];
            }

            /// <summary>
            /// Iterator over the live list; adding or removing instances while a caller enumerates
            /// makes the next step throw InvalidOperationException.
            /// </summary>
            public IEnumerable<CollageBackground.ObjectInstance> GetInstances()
            {
                foreach (CollageBackground.ObjectInstance current in this.mInstances)
                {
                    yield return current;
                }
                yield break;
            }

            /// <summary>
            /// aType must be a key of the provider or the lookup throws; aIndex may range from 0 to
            /// the current count, where the count appends. The new instance starts with constructor
            /// defaults, then SetSample installs the sample.
            /// </summary>
            public CollageBackground.ObjectInstance InsertInstance(int aIndex, string aType)
            {
                CollageBackground.ObjectInstance ObjectInstance = new CollageBackground.ObjectInstance(mBackground);
                ObjectInstance.SetSample(this.mProvider[aType]);
                this.mInstances.Insert(aIndex, ObjectInstance);
                return ObjectInstance;
            }

            /// <summary>
            /// The copy goes in at aIndex and the original moves to aIndex+1, so for [A, B]
            /// duplicating 0 gives [copy of A, A, B].
            /// </summary>
            public void DuplicateInstance(int aIndex)
            {
                this.mInstances.Insert(aIndex, new CollageBackground.ObjectInstance(this.mInstances[aIndex]));
            }

            public void RemoveInstance(int aIndex)
            {
                this.mInstances.RemoveAt(aIndex);
            }

            internal void Optimize()
            {
            }

            /// <summary>
            /// Draws instances in list order, then queues a null shader change so the next layer
            /// begins from no shader and instance shader comparisons start from that state.
            /// </summary>
            internal void Draw(IxnoNix.Framework.Utils.Painter g, IxnoNix.Core.Coord2D aCamera, float aAlpha, float aTimeValue)
            {
                foreach (CollageBackground.ObjectInstance current in this.mInstances)
                {
                    current.Draw(g, aCamera, aAlpha, aTimeValue);
                }
                g.AddShaderModeChange(null, new IxnoNix.Framework.Shader.Params[0]);
            }

            /// <summary>
            /// One child element per instance, in list order.
            /// </summary>
            internal XmlElement CreateXMLElement(XmlDocument xml)
            {
                XmlElement xmlElement = xml.CreateElement("Layer");
                xmlElement.SetAttribute("name", this.Name);
                foreach (CollageBackground.ObjectInstance current in this.mInstances)
                {
                    xmlElement.AppendChild(current.CreateXMLElement(xml));
                }
                return xmlElement;
            }

            /// <summary>
            /// Appends parsed instances to whatever the layer already holds; ApplyXML always passes
            /// a fresh layer. The name attribute is required.
            /// </summary>
            internal void ApplyXMLElement(XmlElement aLayerNode, Dictionary<string, CollageBackground.IObjectSample> aSamples, Dictionary<string, IxnoNix.Framework.Shader> aShaders)
            {
                this.Name = aLayerNode.Attributes["name"].Value;
                foreach (XmlElement xmlElement in aLayerNode.SelectNodes("ObjectInstance"))
                {
                    CollageBackground.ObjectInstance ObjectInstance = new CollageBackground.ObjectInstance(mBackground);
                    ObjectInstance.ApplyXMLElement(xmlElement, aSamples, aShaders);
                    this.mInstances.Add(ObjectInstance);
                }
            }
        }

        /// <summary>
        /// Per-group settings read by every instance bound to this entry: offsets added to
        /// position, slopes added to image slopes, alpha multiplied into painter alpha, tint
        /// blended into painter color, and a visibility switch.
        /// </summary>
        public class GroupControl
        {
            public float AbsoluteOffsetX;
            public float AbsoluteOffsetY;
            public float OffsetX;
            public float OffsetY;
            public int SlopeH;
            public int SlopeV;
            public float Alpha;
            public IxnoNix.Core.Color Tint;
            public bool Visible;
            public string Name;

            /// <summary>
            /// Starts from the Reset values.
            /// </summary>
            public GroupControl()
            {
                Reset();
            }

            /// <summary>
            /// Neutral state: no offset or slope, full alpha, white tint, visible, and no name, so
            /// DrawInfo shows no group label.
            /// </summary>
            public void Reset()
            {
                AbsoluteOffsetX = 0.0f;
                AbsoluteOffsetY = 0.0f;
                OffsetX = 0.0f;
                OffsetY = 0.0f;
                SlopeH = 0;
                SlopeV = 0;
                Alpha = 1.0f;
                Tint = IxnoNix.Core.Palette.WHITE;
                Visible = true;
                Name = null;
            }
        }

        /// <summary>
        /// One placed object on a layer: position, parallax, color and per-sample parameters, with
        /// a reference to the shared sample that draws it and an optional shader.
        /// </summary>
        public class ObjectInstance
        {
            private CollageBackground mBackground;
            private CollageBackground.IObjectSample mSample;
            /// <summary>
            /// Written as the type attribute; SetSample takes it from the sample's Name.
            /// </summary>
            public string SampleIdentifier;
            public IxnoNix.Core.Coord2D Offset;
            /// <summary>
            /// Parallax in hundredths: 100 moves one screen pixel per camera pixel, 50 half as far,
            /// 0 keeps the object fixed on screen.
            /// </summary>
            public IxnoNix.Core.Coord2D Parallax;
            /// <summary>
            /// Scroll speed in hundredths, read by image and particle samples; multiplied by 0.01
            /// before use.
            /// </summary>
            public IxnoNix.Core.Coord2D AutoDisplacement;
            /// <summary>
            /// Extra scroll per camera pixel in hundredths, added to the scroll amount by image
            /// samples.
            /// </summary>
            public IxnoNix.Core.Coord2D AutoDisplacementExtraParallax;
            public IxnoNix.Core.Color Color;
            /// <summary>
            /// 0 to 255, converted with GetValueFromByte before drawing.
            /// </summary>
            public byte Alpha;
            public IxnoNix.Framework.BLEND_MODE Blend;
            /// <summary>
            /// Mode value whose meaning depends on the sample: flips 0 to 3 for every sample type,
            /// plus floor, wall, ceiling and 3D wall modes for images.
            /// </summary>
            public int IntParam;
            /// <summary>
            /// Image samples use it as the frame duration in sixtieths for animation and as the
            /// strength of the floor, wall and ceiling modes.
            /// </summary>
            public int IntParam2;
            public bool BoolParam;
            /// <summary>
            /// Scale in percent; 100 is natural size.
            /// </summary>
            public int ScaleX;
            public int ScaleY;
            public int SlopeH;
            public int SlopeV;
            /// <summary>
            /// A nonzero value turns on frame animation for image samples that have frames.
            /// </summary>
            public int ParamA;

            private IxnoNix.Framework.Shader mShader;
            public string ShaderIdentifier;

            /// <summary>
            /// Parallax of the far edge in the 3D wall modes, in hundredths like Parallax.
            /// </summary>
            public IxnoNix.Core.Coord2D ParallaxAlt;
            
            private int mGroupIndex;

            public CollageBackground.IObjectSample Sample
            {
                get
                {
                    return this.mSample;
                }
            }

            /// <summary>
            /// Storing an index also rebinds GroupControl: indices 0 to Length-1 take the matching
            /// shared entry, anything else, including negatives, sets null, so the instance ignores
            /// groups.
            /// </summary>
            public int GroupIndex
            {
                get
                {
                    return this.mGroupIndex;
                }
                set
                {
                    this.mGroupIndex = value;
                    if (this.mBackground.GroupControls.Length > 0 && this.GroupIndex >= 0 && this.GroupIndex < this.mBackground.GroupControls.Length)
                    {
                        this.GroupControl = this.mBackground.GroupControls[this.GroupIndex];
                    }
                    else
                    {
                        this.GroupControl = null;
                    }
                }
            }
            public CollageBackground.GroupControl GroupControl { get; private set; }

            /// <summary>
            /// With a sample, only the fields that sample resets change and the rest keep their
            /// values. Without one, every parameter returns to its default, which is what the
            /// constructor relies on, since mSample is still null there.
            /// </summary>
            public void ResetParams()
            {
                if (this.mSample != null)
                {
                    this.mSample.ResetParams(this);
                    return;
                }
                this.Color = IxnoNix.Core.Palette.WHITE;
                this.Alpha = 255;
                this.Blend = IxnoNix.Framework.BLEND_MODE.NORMAL;
                this.IntParam = 0;
                this.IntParam2 = 0;
                this.BoolParam = false;
                this.ScaleX = 100;
                this.ScaleY = 100;
                this.SlopeH = 0;
                this.SlopeV = 0;
                this.ParamA = 0;
            }

            /// <summary>
            /// Rounds the exact position to whole pixels; samples use this for placement.
            /// </summary>
            public IxnoNix.Core.Coord2D GetScreenPos(IxnoNix.Core.Coord2D aCamera)
            {
                float x;
                float y;
                GetExactScreenPos(aCamera, out x, out y);
                return new IxnoNix.Core.Coord2D(IxnoNix.Core.MathBasics.Round(x), IxnoNix.Core.MathBasics.Round(y));
            }

            /// <summary>
            /// Uses Parallax converted to fractions, so Parallax of 50 becomes 0.5.
            /// </summary>
            public void GetExactScreenPos(IxnoNix.Core.Coord2D aCamera, out float x, out float y)
            {
                IxnoNix.Core.Vector2D vector2D = this.GetFloatParallax();
                GetExactScreenPointPos(aCamera, Offset, out x, out y, vector2D.X, vector2D.Y);
            }

            /// <summary>
            /// Parallax factors arrive as fractions. Result x = offset.X + round(group OffsetX) -
            /// camera.X * parallaxX + round(group AbsoluteOffsetX), and likewise for y. With offset
            /// (300, 10), factors (0.5, 1), camera (200, 40) and no group, x = 300 - 100 = 200 and
            /// y = 10 - 40 = -30.
            /// </summary>
            public void GetExactScreenPointPos(IxnoNix.Core.Coord2D aCamera, IxnoNix.Core.Coord2D offset, out float x, out float y, float parallaxX, float parallaxY)
            {
                IxnoNix.Core.Vector2D vector2D = new IxnoNix.Core.Vector2D(parallaxX, parallaxY);
                IxnoNix.Core.Coord2D GroupOffset;
                if (this.GroupControl != null)
                {
                    offset.X += IxnoNix.Core.MathBasics.Round(this.GroupControl.OffsetX);
                    offset.Y += IxnoNix.Core.MathBasics.Round(this.GroupControl.OffsetY);
                    GroupOffset = new IxnoNix.Core.Coord2D(IxnoNix.Core.MathBasics.Round(this.GroupControl.AbsoluteOffsetX), IxnoNix.Core.MathBasics.Round(this.GroupControl.AbsoluteOffsetY));
                }
                else
                {
                    GroupOffset = IxnoNix.Core.Coord2D.Zero;
                }
                IxnoNix.Core.Vector2D vector2D2 = aCamera.ToVector2D() * vector2D;
                x = offset.X - vector2D2.X + GroupOffset.X;
                y = offset.Y - vector2D2.Y + GroupOffset.Y;
            }

            /// <summary>
            /// Hundredths to fractions: (100, 50) becomes (1, 0.5).
            /// </summary>
            private IxnoNix.Core.Vector2D GetFloatParallax()
            {
                return Parallax.ToVector2D() * 0.01f;
            }
            /// <summary>
            /// Skips instances with no sample or whose group is hidden or fully transparent.
            /// Otherwise it saves painter alpha and color, applies group alpha and tint, switches
            /// shader if needed, lets the sample draw, then restores alpha and color.
            /// </summary>
            public void Draw(IxnoNix.Framework.Utils.Painter g, IxnoNix.Core.Coord2D aCamera, float aAlpha, float aTimeValue)
            {
                if (this.mSample == null)
                {
                    return;
                }
                if (this.GroupControl != null)
                {
                    if (!this.GroupControl.Visible)
                    {
                        return;
                    }
                    if (this.GroupControl.Alpha <= 0f)
                    {
                        return;
                    }
                }
                // Restoring these afterwards keeps one instance's group alpha and tint from
                // carrying into the next instance drawn.
                float Alpha = g.Alpha;
                IxnoNix.Core.Color Tint = g.Color;
                if (this.GroupControl != null)
                {
                    // Multiplies, so group alpha 0.5 on painter alpha 0.8 draws at 0.4.
                    g.Alpha *= this.GroupControl.Alpha;
                    g.Color = IxnoNix.Core.Color.BlendTint(g.Color, this.GroupControl.Tint);
                }
                // Queues a shader change only when it differs from the last queued one, so
                // consecutive instances sharing a shader add no extra changes.
                if (g.GetLastAddedShaderChange() != this.mShader)
                {
                    g.AddShaderModeChange(this.mShader, new IxnoNix.Framework.Shader.Params[0]);
                }
                this.mSample.Draw(g, this, aCamera, aTimeValue);
                g.Alpha = Alpha;
                g.Color = Tint;
            }

            /// <summary>
            /// Editor overlay for one instance: an outline of its screen rectangle and a pulsing
            /// star at its position, both scaled by aScale and shifted by aOffset, plus a text
            /// panel with index, type, position, parallax, group, shader and the sample's parameter
            /// text. Returns early when aAlpha is 0 or less.
            /// </summary>
            public virtual void DrawInfo(IxnoNix.Framework.Utils.Painter g, IxnoNix.Core.Coord2D aCamera, float aAlpha, IxnoNix.Framework.Utils.ImageFont aFont, float aTimeValue, float aScale, IxnoNix.Core.Coord2D aOffset, int aIndex, int aInstanceCount)
            {
                if (aAlpha <= 0f)
                {
                    return;
                }
                IxnoNix.Core.Color aColor = IxnoNix.Core.Palette.CreateColor(aTimeValue * 4f, 1f, 0.75f);
                IxnoNix.Core.Rectangle screenRectangle = this.GetScreenRectangle(aCamera);
                screenRectangle = IxnoNix.Core.Rectangle.GetScaled(screenRectangle, aScale);
                screenRectangle.Translate(aOffset.X, aOffset.Y);
                g.DrawRectangleOutline(screenRectangle, aColor, aAlpha);
                IxnoNix.Core.Coord2D screenPos = this.GetScreenPos(aCamera);
                screenPos = IxnoNix.Core.Coord2D.GetScaled(screenPos, aScale);
                screenPos.X += aOffset.X;
                screenPos.Y += aOffset.Y;
                // The radius factor sin(t) * 0.25 + 0.75 swings between 0.5 and 1, so the star
                // pulses between 8 and 16 pixels; it also rotates at four times aTimeValue.
                g.DrawStarPoligon((float)screenPos.X, (float)screenPos.Y, 16f * (IxnoNix.Core.MathBasics.Sin(aTimeValue) * 0.25f + 0.75f), 5, aTimeValue * 4f, aColor, aAlpha);
                string text = "POS: " + this.Offset.ToStringXY() + "\nPARALLAX: " + this.Parallax.X.ToString("0.0") + "," + this.Parallax.Y.ToString("0.0") + "\nGROUP: " + this.GroupIndex + "\nSHADER: " + ((this.ShaderIdentifier == "") ? "(NONE)" : this.ShaderIdentifier);
                string name = "";
                // The group name is appended for indices from 1 upward that have a non-null name;
                // group 0 shows no name here.
                if (this.GroupIndex > 0 && this.GroupIndex < this.mBackground.GroupControls.Length)
                {
                    name = this.mBackground.GroupControls[this.GroupIndex].Name;
                    if (name != null)
                    {
                        text = text + " {" + name + "}";
                    }
                }
                string aText = "";
                if (this.mSample == null)
                {
                    aText = "{VOID}";
                }
                else
                {
                    aText = this.mSample.Name.ToUpper();
                    text = text + "\n" + this.mSample.GetParamsInfo(this);
                }
                string text2 = "INSTANCE: ";
                // Shown one-based, so aIndex 0 of 5 reads "1 of 5".
                int num = aIndex + 1;
                string text3 = text2 + num.ToString() + " of " + aInstanceCount;
                string text4 = text3 + "\nTYPE: " + aText + "\n\n" + text;
                Commands.DrawTextOnPanel(g, text4, Assets.FONT_DEFAULT, 16, 16, IxnoNix.Core.Palette.BLACK, IxnoNix.Core.Palette.WHITE, IxnoNix.Core.Palette.WHITE, 0.5f, 1f, -1, null);
            }

            /// <summary>
            /// The sample's bounds, relative to the object's origin, shifted by the rounded screen
            /// position. Without a sample a 32 by 32 box starting at the position stands in.
            /// </summary>
            public IxnoNix.Core.Rectangle GetScreenRectangle(IxnoNix.Core.Coord2D aCamera)
            {
                IxnoNix.Core.Coord2D screenPos = this.GetScreenPos(aCamera);
                if (this.mSample != null)
                {
                    IxnoNix.Core.Rectangle bounds = this.mSample.GetBounds(this);
                    bounds.X += screenPos.X;
                    bounds.Y += screenPos.Y;
                    return bounds;
                }
                return new IxnoNix.Core.Rectangle(screenPos.X, screenPos.Y, 32, 32);
            }


            /// <summary>
            /// mBackground is assigned first because the GroupIndex setter reads its GroupControls.
            /// ResetParams runs while mSample is null, so every parameter gets its default. New
            /// instances then get parallax 100 on both axes and group 0.
            /// </summary>
            public ObjectInstance(CollageBackground aOwner)
            {
                this.mBackground = aOwner;
                this.ResetParams();
                this.Parallax = new IxnoNix.Core.Coord2D(100, 100);
                this.ParallaxAlt = new IxnoNix.Core.Coord2D(100, 100);
                this.AutoDisplacementExtraParallax = new IxnoNix.Core.Coord2D(0, 0);
                this.GroupIndex = 0;
                this.mShader = null;
                this.ShaderIdentifier = "";
            }
            /// <summary>
            /// Takes over every field of o, including its background, sample, group binding and
            /// shader.
            /// </summary>
            public ObjectInstance(CollageBackground.ObjectInstance o)
            {
                this.CopyValuesFrom(o);
            }
            /// <summary>
            /// The instance's identifier follows the sample's Name, which is what CreateXMLElement
            /// saves as type.
            /// </summary>
            public void SetSample(CollageBackground.IObjectSample aSample)
            {
                this.mSample = aSample;
                this.SampleIdentifier = aSample.Name;
            }


            /// <summary>
            /// The name is what gets saved; ApplyXMLElement resolves it back to a shader through
            /// the shader dictionary.
            /// </summary>
            public void SetShader(IxnoNix.Framework.Shader aShader, string aShaderName)
            {
                this.mShader = aShader;
                this.ShaderIdentifier = aShaderName;
            }

            /// <summary>
            /// Writes every parameter as an attribute in the current integer format, which the
            /// non-legacy branch of ApplyXMLElement reads back.
            /// </summary>
            internal XmlElement CreateXMLElement(XmlDocument xml)
            {
                XmlElement xmlElement = xml.CreateElement("ObjectInstance");
                xmlElement.SetAttribute("type", this.SampleIdentifier);
                xmlElement.SetAttribute("position", this.Offset.ToStringXY());
                xmlElement.SetAttribute("parallax", this.Parallax.ToStringXY());
                xmlElement.SetAttribute("parallax_alt", this.ParallaxAlt.ToStringXY());
                xmlElement.SetAttribute("auto_scroll", this.AutoDisplacement.ToStringXY());
                xmlElement.SetAttribute("auto_scroll_parallax", this.AutoDisplacementExtraParallax.ToStringXY());
                xmlElement.SetAttribute("color", this.Color.ToStringHexRGB());
                xmlElement.SetAttribute("alpha", this.Alpha.ToString());
                xmlElement.SetAttribute("blend", this.Blend.ToString());
                xmlElement.SetAttribute("scale_x", this.ScaleX.ToString());
                xmlElement.SetAttribute("scale_y", this.ScaleY.ToString());
                xmlElement.SetAttribute("slope_h", this.SlopeH.ToString());
                xmlElement.SetAttribute("slope_v", this.SlopeV.ToString());
                xmlElement.SetAttribute("group_index", this.GroupIndex.ToString());
                xmlElement.SetAttribute("param_int", this.IntParam.ToString());
                xmlElement.SetAttribute("param_int_2", this.IntParam2.ToString());
                xmlElement.SetAttribute("param_a", this.ParamA.ToString());
                xmlElement.SetAttribute("param_bool", this.BoolParam.ToString());
                xmlElement.SetAttribute("shader", this.ShaderIdentifier);
                return xmlElement;
            }

            /// <summary>
            /// Rebuilds an instance from an element. type, position, parallax, auto_scroll, color,
            /// alpha, blend, group_index, param_int and param_bool are required; a missing one
            /// makes its .Value access throw NullReferenceException. Other attributes are optional.
            /// </summary>
            internal void ApplyXMLElement(XmlElement item, Dictionary<string, CollageBackground.IObjectSample> aSamples, Dictionary<string, IxnoNix.Framework.Shader> aShaders)
            {
                var sampleId = item.Attributes["type"].Value;
                CollageBackground.IObjectSample mSample;
                if (!aSamples.TryGetValue(sampleId, out mSample))
                {
                    // An unknown type falls back to the first dictionary entry and logs a warning,
                    // so the instance still loads; with an empty dictionary First throws
                    // InvalidOperationException.
                    mSample = aSamples.First().Value;
                    System.Console.WriteLine(string.Format("W A R N I N G: Invalid sample type \"{0}\"!", sampleId));
                }
                this.SetSample(mSample);

                string[] array = item.Attributes["position"].Value.Split(',');
                this.Offset = new IxnoNix.Core.Coord2D(int.Parse(array[0]), int.Parse(array[1]));
                // Legacy documents store parallax and scroll as fractions and alpha as 0 to 1.
                // "0.5,1" parallax becomes (50, 100), and alpha "0.5" becomes 127, since the cast
                // truncates 127.5. parallax_alt and auto_scroll_parallax are not read in this
                // branch.
                if (this.mBackground.Version == -1)
                {
                    array = item.Attributes["parallax"].Value.Split(',');
                    this.Parallax = new IxnoNix.Core.Coord2D(IxnoNix.Core.MathBasics.Round(float.Parse(array[0], CultureInfo.InvariantCulture) * 100f), IxnoNix.Core.MathBasics.Round(float.Parse(array[1], CultureInfo.InvariantCulture) * 100f));
                    array = item.Attributes["auto_scroll"].Value.Split(',');
                    this.AutoDisplacement = new IxnoNix.Core.Coord2D(IxnoNix.Core.MathBasics.Round(float.Parse(array[0], CultureInfo.InvariantCulture) * 100f), IxnoNix.Core.MathBasics.Round(float.Parse(array[1], CultureInfo.InvariantCulture) * 100f));
                    this.Color = IxnoNix.Core.Palette.CreateColor("#" + item.Attributes["color"].Value);
                    this.Alpha = (byte)(float.Parse(item.Attributes["alpha"].Value, CultureInfo.InvariantCulture) * 255f);
                }
                else
                {
                    array = item.Attributes["parallax"].Value.Split(',');
                    this.Parallax = new IxnoNix.Core.Coord2D(int.Parse(array[0]), int.Parse(array[1]));
                    // When absent, ParallaxAlt keeps its current value, which for a fresh instance
                    // is the constructor's (100, 100); the same holds for auto_scroll_parallax.
                    if (item.HasAttribute("parallax_alt"))
                    {
                        array = item.Attributes["parallax_alt"].Value.Split(',');
                        this.ParallaxAlt = new IxnoNix.Core.Coord2D(int.Parse(array[0]), int.Parse(array[1]));
                    }
                    array = item.Attributes["auto_scroll"].Value.Split(',');
                    this.AutoDisplacement = new IxnoNix.Core.Coord2D(int.Parse(array[0]), int.Parse(array[1]));
                    if (item.HasAttribute("auto_scroll_parallax"))
                    {
                        array = item.Attributes["auto_scroll_parallax"].Value.Split(',');
                        this.AutoDisplacementExtraParallax = new IxnoNix.Core.Coord2D(int.Parse(array[0]), int.Parse(array[1]));
                    }
                    this.Color = IxnoNix.Core.Palette.CreateColor("#" + item.Attributes["color"].Value);
                    this.Alpha = byte.Parse(item.Attributes["alpha"].Value);
                }
                // Parsed by enum member name, the same text Blend.ToString writes; an unknown name
                // makes Enum.Parse throw ArgumentException.
                this.Blend = (IxnoNix.Framework.BLEND_MODE)System.Enum.Parse(typeof(IxnoNix.Framework.BLEND_MODE), item.Attributes["blend"].Value);
                // Goes through the setter, so the instance also binds to the matching
                // GroupControl, or to null when out of range.
                this.GroupIndex = int.Parse(item.Attributes["group_index"].Value);
                this.IntParam = int.Parse(item.Attributes["param_int"].Value);
                // Absent param_int_2 and param_a reset to 0 rather than keeping earlier values.
                this.IntParam2 = (item.HasAttribute("param_int_2") ? int.Parse(item.Attributes["param_int_2"].Value) : 0);
                this.ParamA = (item.HasAttribute("param_a") ? int.Parse(item.Attributes["param_a"].Value) : 0);
                this.BoolParam = bool.Parse(item.Attributes["param_bool"].Value);
                // Slope and scale attributes are optional; when absent the fields keep their
                // current values, the constructor defaults for a fresh instance.
                XmlAttribute xmlAttribute = item.Attributes["slope_h"];
                if (xmlAttribute != null)
                {
                    this.SlopeH = int.Parse(xmlAttribute.Value);
                }
                xmlAttribute = item.Attributes["slope_v"];
                if (xmlAttribute != null)
                {
                    this.SlopeV = int.Parse(xmlAttribute.Value);
                }
                xmlAttribute = item.Attributes["scale_x"];
                if (xmlAttribute != null)
                {
                    this.ScaleX = int.Parse(xmlAttribute.Value);
                }
                xmlAttribute = item.Attributes["scale_y"];
                if (xmlAttribute != null)
                {
                    this.ScaleY = int.Parse(xmlAttribute.Value);
                }
                this.ShaderIdentifier = (item.HasAttribute("shader") ? item.Attributes["shader"].Value : "");
                // Looks the name up with the dictionary indexer, not GetShader, so every saved
                // shader name, including an absent one read as an empty string, must be a key of
                // aShaders or this throws KeyNotFoundException.
                this.SetShader(aShaders[this.ShaderIdentifier], this.ShaderIdentifier);
            }

            /// <summary>
            /// mBackground is copied before GroupIndex because the setter rebinds the group through
            /// it; reversing the order would fail on a fresh instance whose background is still
            /// null.
            /// </summary>
            internal void CopyValuesFrom(CollageBackground.ObjectInstance o)
            {
                this.mBackground = o.mBackground;
                this.mSample = o.mSample;
                this.SampleIdentifier = o.SampleIdentifier;
                this.Offset = o.Offset;
                this.Parallax = o.Parallax;
                this.ParallaxAlt = o.ParallaxAlt;
                this.AutoDisplacement = o.AutoDisplacement;
                this.AutoDisplacementExtraParallax = o.AutoDisplacementExtraParallax;
                this.Color = o.Color;
                this.Alpha = o.Alpha;
                this.Blend = o.Blend;
                this.IntParam = o.IntParam;
                this.IntParam2 = o.IntParam2;
                this.BoolParam = o.BoolParam;
                this.ParamA = o.ParamA;
                this.GroupIndex = o.GroupIndex;
                this.ScaleX = o.ScaleX;
                this.ScaleY = o.ScaleY;
                this.SlopeH = o.SlopeH;
                this.SlopeV = o.SlopeV;
                this.mShader = o.mShader;
                this.ShaderIdentifier = o.ShaderIdentifier;
            }
        }

        /// <summary>
        /// Sample that delegates painting to StagePlayer.Inst.DrawCustomSample at the instance's
        /// rounded screen position; no update, no events, and a 2 by 2 box as bounds.
        /// </summary>
        public class CustomPaintSample : CollageBackground.IObjectSample
        {
            public string Name { get; private set; }
            public int UsageCount { get; set; }
            public CustomPaintSample(string aName)
            {
                this.Name = aName;
                this.Reset();
            }
            /// <summary>
            /// A 2 by 2 box around the origin, giving the editor a small rectangle to outline.
            /// </summary>
            public IxnoNix.Core.Rectangle GetBounds(CollageBackground.ObjectInstance aInstance)
            {
                return new IxnoNix.Core.Rectangle(-1, -1, 2, 2);
            }
            public void Reset()
            {
            }
            public void Update(float aDelta)
            {
            }
            public void MakeEvent(string aEvent)
            {
            }
            /// <summary>
            /// Passes the rounded screen position as a vector together with the instance, so the
            /// callee can read its parameters.
            /// </summary>
            public void Draw(IxnoNix.Framework.Utils.Painter g, CollageBackground.ObjectInstance aInstance, IxnoNix.Core.Coord2D aCameraInfo, float aTimeValue)
            {
                IxnoNix.Core.Coord2D screenPos = aInstance.GetScreenPos(aCameraInfo);
                IxnoNix.Core.Vector2D screenVector = screenPos.ToVector2D();
                StagePlayer.Inst.DrawCustomSample(g, screenVector, aInstance);
            }
            public string GetParamsInfo(CollageBackground.ObjectInstance aInstance)
            {
                return string.Concat(new object[]
				{
					"COLOR: ",
					aInstance.Color.ToStringHexRGB(),
					"\nALPHA: ",
					aInstance.Alpha,
					"\nBLEND: ",
					aInstance.Blend,
					"\nINT PARAM: ",
					aInstance.IntParam
				});
            }
            /// <summary>
            /// Resets only IntParam, color and alpha; the other fields keep their values.
            /// </summary>
            public void ResetParams(CollageBackground.ObjectInstance aInstance)
            {
                aInstance.IntParam = 0;
                aInstance.Color = IxnoNix.Core.Palette.WHITE;
                aInstance.Alpha = 255;
            }
            public bool IsUpdateable
            {
                get
                {
                    return false;
                }
            }
            public bool UseEvents
            {
                get
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Draws one image, or one frame of a numbered image sequence, with flips, scale, slopes,
        /// blend, auto-scroll and several perspective modes chosen by IntParam.
        /// </summary>
        public class ImageObjectSample : CollageBackground.IObjectSample
        {
            /// <summary>
            /// IntParam modes: 0 to 3 plain and flips, -1 to -3 the floor, wall and ceiling modes,
            /// 4 and 5 the two 3D wall modes.
            /// </summary>
            private const int GetTransformType = 0;
            private const int FLIP_H = 1;
            private const int FLIP_V = 2;
            private const int FLIP_HV = 3;
            private const int EXPERIMENTAL_PARALLAX_FLOOR = -1;
            private const int EXPERIMENTAL_PARALLAX_WALL = -2;
            private const int EXPERIMENTAL_PARALLAX_CEIL = -3;

            private const int WALL_H_3D = 4;
            private const int WALL_V_3D = 5;

            private IxnoNix.Framework.Image mImage;
            private IxnoNix.Framework.Image[] mAnimImages;
            public string Name { get; private set; }
            public int UsageCount { get; set; }

            /// <summary>
            /// The image's source rectangle moved to the origin, then shifted by the image axis,
            /// and mirrored for flip modes 1 to 3. Every other mode uses the unflipped rectangle,
            /// even when the drawing distorts it.
            /// </summary>
            public IxnoNix.Core.Rectangle GetBounds(CollageBackground.ObjectInstance aInstance)
            {
                IxnoNix.Core.Rectangle rectangle = this.mImage.SourceRectangle;
                rectangle.X = 0;
                rectangle.Y = 0;
                rectangle = IxnoNix.Core.Rectangle.ApplyAxis(rectangle, this.mImage.Axis);
                if (aInstance.IntParam == 1)
                {
                    return IxnoNix.Core.Rectangle.GetFliped(rectangle, true, false);
                }
                if (aInstance.IntParam == 2)
                {
                    return IxnoNix.Core.Rectangle.GetFliped(rectangle, false, true);
                }
                if (aInstance.IntParam == 3)
                {
                    return IxnoNix.Core.Rectangle.GetFliped(rectangle, true, true);
                }
                return rectangle;
            }
            public void Reset()
            {
            }
            public void Update(float aDelta)
            {
            }
            public void MakeEvent(string aEvent)
            {
            }
            /// <summary>
            /// Picks an image or frame, builds the scale from flip mode and percent scale, queues
            /// the instance's blend mode, draws through one of the mode branches, then queues the
            /// previous blend mode again.
            /// </summary>
            public void Draw(IxnoNix.Framework.Utils.Painter g, CollageBackground.ObjectInstance aInstance, IxnoNix.Core.Coord2D aCameraInfo, float aTimeValue)
            {
                IxnoNix.Framework.Image image = this.mImage;
                // Animates only when ParamA is nonzero, the sample has frames and IntParam2 is
                // positive; otherwise the base image is used.
                if (aInstance.ParamA != 0 && this.mAnimImages != null && aInstance.IntParam2 > 0)
                {
                    // Each frame lasts IntParam2 sixtieths, so the full cycle is IntParam2 / 60
                    // times the frame count: IntParam2 6 with 4 frames gives 0.4. A portion of
                    // 0.75 through that cycle picks index 3, and the clamp keeps the index inside
                    // the array.
                    var period = 1f / 60f * (float)aInstance.IntParam2 * (float)this.mAnimImages.Length;
                    var index =
                        IxnoNix.Core.MathBasics.Clamp(
                            (int)(IxnoNix.Core.MathBasics.GetValuePortion(aTimeValue % period, 0, period)
                                  * (float)this.mAnimImages.Length),
                            0, this.mAnimImages.Length - 1);
                    image = this.mAnimImages[index];
                }
                IxnoNix.Core.Coord2D screenPos = aInstance.GetScreenPos(aCameraInfo);
                IxnoNix.Core.Vector2D colVector = screenPos.ToVector2D();
                // Flip modes negate an axis, then percent scale multiplies: mode 1 with ScaleX 150
                // gives scale.X -1.5.
                IxnoNix.Core.Vector2D scale = IxnoNix.Core.Vector2D.One;
                if (aInstance.IntParam == 1)
                {
                    scale.X = -1f;
                }
                else
                {
                    if (aInstance.IntParam == 2)
                    {
                        scale.Y = -1f;
                    }
                    else
                    {
                        if (aInstance.IntParam == 3)
                        {
                            scale.X = -1f;
                            scale.Y = -1f;
                        }
                    }
                }
                scale.X *= (float)aInstance.ScaleX / 100f;
                scale.Y *= (float)aInstance.ScaleY / 100f;
                // Instance and group slopes add, so SlopeH 4 in a group with SlopeH -1 gives 3.
                var slopeH = aInstance.SlopeH + (aInstance.GroupControl != null ? aInstance.GroupControl.SlopeH : 0);
                var slopeV = aInstance.SlopeV + (aInstance.GroupControl != null ? aInstance.GroupControl.SlopeV : 0);
                BLEND_MODE prevMode = g.GetLastAddedBlendMode();
                g.AddBlendModeChange(aInstance.Blend);
                // Any nonzero auto-scroll takes the scroll path ahead of every IntParam mode, so
                // floor, wall, ceiling and 3D modes have no effect on a scrolling instance.
                if (aInstance.AutoDisplacement != IxnoNix.Core.Coord2D.Zero ||
                    aInstance.AutoDisplacementExtraParallax != IxnoNix.Core.Coord2D.Zero)
                {
                    // The modulo binds before the multiply: aTimeValue 10.5 with width 64 gives
                    // 630. With AutoDisplacement.X 50 that is 315, and extra parallax 20 with
                    // camera X 100 adds 20, so the horizontal scroll is 335.
                    float num2 = aTimeValue % (float)image.Width * 60f;
                    float num3 = aTimeValue % (float)image.Height * 60f;
                    int num4 =
                        IxnoNix.Core.MathBasics.Round(
                            num2 * ((float)aInstance.AutoDisplacement.X * 0.01f) +
                                (float)aInstance.AutoDisplacementExtraParallax.X * 0.01f * (float)aCameraInfo.X);
                    int num5 =
                        IxnoNix.Core.MathBasics.Round(
                            num3 * ((float)aInstance.AutoDisplacement.Y * 0.01f) +
                                (float)aInstance.AutoDisplacementExtraParallax.Y * 0.01f * (float)aCameraInfo.Y);
                    // Only the sign of the scale reaches the call, as flip flags.
                    g.DrawImageScroll(image, colVector.X, colVector.Y, num4, num5, aInstance.Color,
                        IxnoNix.Core.MathBasics.GetValueFromByte(aInstance.Alpha), scale.X < 0f, scale.Y < 0f);
                }
                else
                {
                    // Floor mode skews horizontally by an amount depending on the exact screen x
                    // relative to the constant 177, scaled by IntParam2 in hundredths, plus
                    // slopeH.
                    if (aInstance.IntParam == EXPERIMENTAL_PARALLAX_FLOOR)
                    {
                        float exactPosX;
                        float exactPosY;

                        aInstance.GetExactScreenPos(aCameraInfo, out exactPosX, out exactPosY);

                        // With exact x 77 and IntParam2 40, (177 - 77) * 0.01 * 40 = 40, plus
                        // slopeH, rounded; slopeV passes through unchanged.
                        g.DrawSlopeVertex(image, exactPosX, exactPosY,
                            MathBasics.Round((177f - exactPosX) * 0.01f *
                                             (float)aInstance.IntParam2 + slopeH), slopeV, scale.X, scale.Y, aInstance.Color,
                            IxnoNix.Core.MathBasics.GetValueFromByte(aInstance.Alpha));
                    }
                    else
                    {
                        // Wall mode adds to the horizontal scale in proportion to the distance
                        // from 177: x 127 with IntParam2 2 adds 50 * 0.01 * 2 = 1, so scale 1
                        // becomes 2.
                        if (aInstance.IntParam == EXPERIMENTAL_PARALLAX_WALL)
                        {
                            g.DrawImage(image, colVector.X, colVector.Y,
                                scale.X + (177f - colVector.X) * 0.01f *
                                (float)aInstance.IntParam2, scale.Y, 0f, aInstance.Color,
                                IxnoNix.Core.MathBasics.GetValueFromByte(aInstance.Alpha));
                        }
                        else
                        {
                            // Ceiling mode adds to the vertical scale by (100 - y) * 0.01 *
                            // IntParam2; y 50 with IntParam2 2 adds 1.
                            if (aInstance.IntParam == EXPERIMENTAL_PARALLAX_CEIL)
                            {
                                g.DrawImage(image, colVector.X, colVector.Y, scale.X,
                                    scale.Y + (100 - colVector.Y) * 0.01f * (float)aInstance.IntParam2, 0f, aInstance.Color,
                                    IxnoNix.Core.MathBasics.GetValueFromByte(aInstance.Alpha));
                            }
                            else if (aInstance.IntParam == WALL_H_3D)
                            {
                                // The top edge is placed with Parallax and the bottom edge, one
                                // scaled image height lower, with ParallaxAlt, so the two edges
                                // drift at different rates as the camera moves and the quad
                                // shears.
                                float p0x, p0y;

                                aInstance.GetExactScreenPointPos(aCameraInfo, aInstance.Offset, out p0x, out p0y, 0.01f * (float)aInstance.Parallax.X, 0.01f * (float)aInstance.Parallax.Y);

                                var vPaint = MathBasics.Round(scale.Y * (float)image.Height);

                                float p1x, p1y;

                                aInstance.GetExactScreenPointPos(aCameraInfo, aInstance.Offset + new Coord2D(0, vPaint), out p1x, out p1y, 0.01f * (float)aInstance.ParallaxAlt.X, 0.01f * (float)aInstance.ParallaxAlt.Y);

                                var hPaint = MathBasics.Round(scale.X * (float)image.Width);

                                // The image axis scaled like the image is subtracted from both
                                // edges, so the quad is anchored the way a plain draw anchors the
                                // image.
                                var scaleOffsetX = (image.Axis.X * scale.X) ;
                                var scaleOffsetY = (image.Axis.Y * scale.Y) ;

                                p0x -= scaleOffsetX;
                                p0y -= scaleOffsetY;
                                p1x -= scaleOffsetX;
                                p1y -= scaleOffsetY;

                                // Corners in order: top-left, top-right raised or lowered by
                                // slopeV, bottom-left shifted by slopeH, and bottom-right shifted
                                // by both; the top and bottom edges are each hPaint wide.
                                g.DrawImageWithVertex(image,
                                    p0x ,p0y, 
                                    p0x+ hPaint, p0y + slopeV, 
                                    p1x + slopeH , p1y,
                                    p1x + hPaint + slopeH, p1y + slopeV,
                                    aInstance.Color,
                                    IxnoNix.Core.MathBasics.GetValueFromByte(aInstance.Alpha));
                            }
                            else if (aInstance.IntParam == WALL_V_3D)
                            {
                                // The left edge uses Parallax and the right edge, one scaled width
                                // further, uses ParallaxAlt. With offset x 0, width 64, Parallax
                                // 100, ParallaxAlt 50 and camera x 200, the left edge lands at
                                // -200 and the right at 64 - 100 = -36, so the quad spans 164
                                // pixels.
                                float p0x, p0y;

                                aInstance.GetExactScreenPointPos(aCameraInfo, aInstance.Offset, out p0x, out p0y, 0.01f * (float)aInstance.Parallax.X, 0.01f * (float)aInstance.Parallax.Y);

                                var hPaint = MathBasics.Round(scale.X * (float)image.Width);

                                float p1x, p1y;

                                aInstance.GetExactScreenPointPos(aCameraInfo, aInstance.Offset + new Coord2D(hPaint, 0), out p1x, out p1y, 0.01f * (float)aInstance.ParallaxAlt.X, 0.01f * (float)aInstance.ParallaxAlt.Y);

                                var vPaint = MathBasics.Round(scale.Y * (float)image.Height);

                                var scaleOffsetX = (image.Axis.X * scale.X);
                                var scaleOffsetY = (image.Axis.Y * scale.Y);

                                p0x -= scaleOffsetX;
                                p0y -= scaleOffsetY;
                                p1x -= scaleOffsetX;
                                p1y -= scaleOffsetY;

                                // Corners: top-left, top-right lowered by slopeV, bottom-left
                                // shifted by slopeH, and bottom-right shifted by both; the edges
                                // are vPaint tall.
                                g.DrawImageWithVertex(image, 
                                    p0x , p0y, 
                                    p1x , p1y +slopeV,
                                    p0x + slopeH, p0y + vPaint,
                                    p1x + slopeH, p1y + vPaint + slopeV,
                                    aInstance.Color,
                                    IxnoNix.Core.MathBasics.GetValueFromByte(aInstance.Alpha));
                            }
                                            else
                                            {
                                                // Plain modes and any unlisted IntParam: slopes use
                                                // the vertex path, otherwise an ordinary scaled
                                                // draw.
                                                if (slopeH != 0 || slopeV != 0)
                                                {
                                                    g.DrawSlopeVertex(image, colVector.X, colVector.Y, slopeH, slopeV, scale.X, scale.Y, aInstance.Color,
                                                        IxnoNix.Core.MathBasics.GetValueFromByte(aInstance.Alpha));
                                                }
                                                else
                                                {
                                                    g.DrawImage(image, colVector.X, colVector.Y, scale.X, scale.Y, 0f, aInstance.Color,
                                                        IxnoNix.Core.MathBasics.GetValueFromByte(aInstance.Alpha));
                                                }
                                            }
                        }
                    }
                }
                g.AddBlendModeChange(prevMode);
            }
            /// <summary>
            /// Editor text for this sample type; PARAM shows the IntParam mode by name through
            /// GetFlipString.
            /// </summary>
            public string GetParamsInfo(CollageBackground.ObjectInstance aInstance)
            {
                return string.Concat(new object[]
				{
					"AUTO_SCROLL: ",
					aInstance.AutoDisplacement.X.ToString(),
					",",
					aInstance.AutoDisplacement.Y.ToString(),
					"\nAUTO_SCROLL_PARALLAX: ",
					aInstance.AutoDisplacementExtraParallax.X.ToString(),
					",",
					aInstance.AutoDisplacementExtraParallax.Y.ToString(),
                    "\nPARALLAX_ALT: ",
                    aInstance.ParallaxAlt.X.ToString(),
                    ",",
                    aInstance.ParallaxAlt.Y.ToString(),
                    "\nCOLOR: ",
					aInstance.Color.ToStringHexRGB(),
					"\nALPHA: ",
					aInstance.Alpha,
					"\nBLEND: ",
					aInstance.Blend,
					"\nPARAM: ",
					this.GetFlipString(aInstance.IntParam),
					"\nANIM: ",
					aInstance.ParamA,
					"\nVAL#1: ",
					aInstance.IntParam2,
					"\nSCALE: ",
					aInstance.ScaleX,
					" x ",
					aInstance.ScaleY,
					"\nSLOPE: ",
					aInstance.SlopeH,
					", ",
					aInstance.SlopeV
				});
            }
            /// <summary>
            /// Names each IntParam mode; values outside the list show as UNKNOW with the number.
            /// </summary>
            private string GetFlipString(int aTransform)
            {
                if (aTransform == 0)
                {
                    return "NONE";
                }
                if (aTransform == 1)
                {
                    return "H";
                }
                if (aTransform == 2)
                {
                    return "V";
                }
                if (aTransform == 3)
                {
                    return "H-V";
                }
                if (aTransform == -1)
                {
                    return "FLOOR_PARALLAX";
                }
                if (aTransform == -2)
                {
                    return "WALL_PARALLAX";
                }
                if (aTransform == -3)
                {
                    return "CEIL_PARALLAX";
                }

                if (aTransform == WALL_H_3D)
                {
                    return "3D_WALL_HORIZONTAL";
                }

                if (aTransform == WALL_V_3D)
                {
                    return "3D_WALL_VERTICAL";
                }
                return "UNKNOW(" + aTransform + ")";
            }
            /// <summary>
            /// Resets flip mode, color, alpha, scale, slopes and ParamA; IntParam2, auto-scroll and
            /// parallax keep their values.
            /// </summary>
            public void ResetParams(CollageBackground.ObjectInstance aInstance)
            {
                aInstance.IntParam = 0;
                aInstance.Color = IxnoNix.Core.Palette.WHITE;
                aInstance.Alpha = 255;
                aInstance.ScaleX = 100;
                aInstance.ScaleY = 100;
                aInstance.SlopeH = 0;
                aInstance.SlopeV = 0;
                aInstance.ParamA = 0;
            }
            public IxnoNix.Framework.Image Image
            {
                get
                {
                    return this.mImage;
                }
            }
            public IxnoNix.Framework.Image[] AnimImages
            {
                get
                {
                    return this.mAnimImages;
                }
            }
            /// <summary>
            /// mImage is always the given image. A key ending in '0' is treated as the first of a
            /// numbered sequence: the last character is cut and the library is probed with 0, 1, 2
            /// and so on until a lookup fails. "tree0" collects tree0, tree1, tree2 if tree3 is
            /// missing, while "tree10" probes tree10, tree11 and so on.
            /// </summary>
            public ImageObjectSample(string aName, KeyValuePair<string, IxnoNix.Framework.Image> aImage, IxnoNix.Framework.Utils.ImageLibrary lib)
            {
                this.Name = aName;
                this.mImage = aImage.Value;
                if (aImage.Key.Last<char>() != '0')
                {
                    return;
                }
                var filePath = aImage.Key.Substring(0, aImage.Key.Length - 1);
                var images = new List<IxnoNix.Framework.Image>();
                var i = 0;
                IxnoNix.Framework.Image tmp = null;
                while (lib.TryGetImage(filePath + i, out tmp))
                {
                    images.Add(tmp);
                    i++;
                }
                // A single found image leaves mAnimImages null, so the Draw animation branch is
                // skipped.
                if (images.Count() > 1)
                {
                    this.mAnimImages = images.ToArray();
                }
                images.Clear();
                images = null;
            }
            public bool IsUpdateable
            {
                get
                {
                    return false;
                }
            }
            public bool UseEvents
            {
                get
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Plays a character animation through one animator owned by the sample, so all instances
        /// of the sample show the same frame at the same time.
        /// </summary>
        public class AnimObjectSample : CollageBackground.IObjectSample
        {
            private const int FLIP_NONE = 0;
            private const int FLIP_H = 1;
            private const int FLIP_V = 2;
            private const int FLIP_HV = 3;
            private IxnoNix.Framework.Utils.Animation.CharAnimation mAnim;
            public string Name { get; private set; }
            public int UsageCount { get; set; }
            /// <summary>
            /// Shared by every instance of this sample; CollageBackground.Update advances it once
            /// per call because the sample is listed once.
            /// </summary>
            private IxnoNix.Framework.Utils.Animation.CharAnimator mAnimator = new IxnoNix.Framework.Utils.Animation.CharAnimator();
            public AnimObjectSample(string aName, IxnoNix.Framework.Utils.Animation.CharAnimation aAnim)
            {
                this.Name = aName;
                this.mAnim = aAnim;
                this.Reset();
            }
            /// <summary>
            /// A 2 by 2 box around the origin for the editor outline.
            /// </summary>
            public IxnoNix.Core.Rectangle GetBounds(CollageBackground.ObjectInstance aInstance)
            {
                return new IxnoNix.Core.Rectangle(-1, -1, 2, 2);
            }
            public IxnoNix.Framework.Utils.Animation.CharAnimator Animator
            {
                get
                {
                    return this.mAnimator;
                }
            }
            /// <summary>
            /// Restarts the animation from its start; the constructor calls it so a frame is ready
            /// before the first Update.
            /// </summary>
            public void Reset()
            {
                this.mAnimator.SetAnimAndPlay(this.mAnim);
            }
            public void Update(float aDelta)
            {
                this.mAnimator.Update(aDelta);
            }
            public void MakeEvent(string aEvent)
            {
            }
            /// <summary>
            /// Skips drawing while the animator has no current frame. Only the flip modes apply
            /// here; scale, slopes and auto-scroll fields are not read. The blend mode is queued
            /// around the draw and the previous one restored.
            /// </summary>
            public void Draw(IxnoNix.Framework.Utils.Painter g, CollageBackground.ObjectInstance aInstance, IxnoNix.Core.Coord2D aCameraInfo, float aTimeValue)
            {
                IxnoNix.Framework.Utils.Animation.CharAnimation.Frame currentFrame = this.mAnimator.CurrentFrame;
                if (currentFrame == null)
                {
                    return;
                }
                IxnoNix.Core.Coord2D screenPos = aInstance.GetScreenPos(aCameraInfo);
                IxnoNix.Core.Vector2D colVector = screenPos.ToVector2D();
                IxnoNix.Core.Vector2D scale = IxnoNix.Core.Vector2D.One;
                if (aInstance.IntParam == 1)
                {
                    scale.X = -1f;
                }
                else
                {
                    if (aInstance.IntParam == 2)
                    {
                        scale.Y = -1f;
                    }
                    else
                    {
                        if (aInstance.IntParam == 3)
                        {
                            scale.X = -1f;
                            scale.Y = -1f;
                        }
                    }
                }
                IxnoNix.Framework.BLEND_MODE lastAddedBlendMode = g.GetLastAddedBlendMode();
                g.AddBlendModeChange(aInstance.Blend);
                this.mAnimator.CurrentFrame.DrawOptimized(g, (int)colVector.X, (int)colVector.Y, scale.X, scale.Y, aInstance.Color, IxnoNix.Core.MathBasics.GetValueFromByte(aInstance.Alpha));
                g.AddBlendModeChange(lastAddedBlendMode);
            }
            public string GetParamsInfo(CollageBackground.ObjectInstance aInstance)
            {
                return string.Concat(new object[]
				{
					"COLOR: ",
					aInstance.Color.ToStringHexRGB(),
					"\nALPHA: ",
					aInstance.Alpha,
					"\nBLEND: ",
					aInstance.Blend,
					"\nFLIPS: ",
					this.GetFlipString(aInstance.IntParam)
				});
            }
            private string GetFlipString(int aFlip)
            {
                if (aFlip == 0)
                {
                    return "NONE";
                }
                if (aFlip == 1)
                {
                    return "H";
                }
                if (aFlip == 2)
                {
                    return "V";
                }
                if (aFlip == 3)
                {
                    return "H-V";
                }
                return "UNKNOW(" + aFlip + ")";
            }
            public void ResetParams(CollageBackground.ObjectInstance aInstance)
            {
                aInstance.IntParam = 0;
                aInstance.Color = IxnoNix.Core.Palette.WHITE;
                aInstance.Alpha = 255;
            }
            public bool IsUpdateable
            {
                get
                {
                    return true;
                }
            }
            public bool UseEvents
            {
                get
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Plays one particle effect through a player owned by the sample, so all instances show
        /// the same particles at their own positions.
        /// </summary>
        public class ParticleEffectObjectSample : CollageBackground.IObjectSample
        {
            private const int FLIP_NONE = 0;
            private const int FLIP_H = 1;
            private const int FLIP_V = 2;
            private const int FLIP_HV = 3;
            private ParticleEffect.Definition mEffect;
            private ParticleEffect mEffectPlayer;
            public string Name { get; private set; }
            public int UsageCount { get; set; }
            public ParticleEffectObjectSample(string aName, ParticleEffect.Definition aEffect)
            {
                this.Name = aName;
                this.mEffect = aEffect;
                this.Reset();
            }
            public IxnoNix.Core.Rectangle GetBounds(CollageBackground.ObjectInstance aInstance)
            {
                return this.mEffect.Bounds;
            }
            /// <summary>
            /// Replaces the player with a fresh one at the origin, restarting the effect.
            /// </summary>
            public void Reset()
            {
                this.mEffectPlayer = new ParticleEffect(this.mEffect, IxnoNix.Core.Coord3D.ZERO, IxnoNix.Core.Vector2D.One, 0, null);
            }
            public void Update(float aDelta)
            {
                this.mEffectPlayer.Update(aDelta);
            }
            public void MakeEvent(string aEvent)
            {
            }
            public void Draw(IxnoNix.Framework.Utils.Painter g, CollageBackground.ObjectInstance aInstance, IxnoNix.Core.Coord2D aCameraInfo, float aTimeValue)
            {
                IxnoNix.Core.Coord2D screenPos = aInstance.GetScreenPos(aCameraInfo);
                IxnoNix.Core.Vector2D scale = IxnoNix.Core.Vector2D.One;
                if (aInstance.IntParam == 1)
                {
                    scale.X = -1f;
                }
                else
                {
                    if (aInstance.IntParam == 2)
                    {
                        scale.Y = -1f;
                    }
                    else
                    {
                        if (aInstance.IntParam == 3)
                        {
                            scale.X = -1f;
                            scale.Y = -1f;
                        }
                    }
                }
                // The effect bounds give the wrap range for auto-scroll; a zero or negative size
                // skips scrolling on that axis.
                int width = this.mEffect.Bounds.Width;
                int height = this.mEffect.Bounds.Height;
                if (width > 0)
                {
                    // Here the camera term is subtracted and the result wrapped by the bounds
                    // size. Width 32, aTimeValue 2 and AutoDisplacement.X 100 give 120, and 120 %
                    // 32 adds 24; C# % keeps the dividend's sign, so negative amounts stay between
                    // -31 and 0.
                    float num = aTimeValue % (float)this.mEffect.Bounds.Width * 60f;
                    screenPos.X += (int)(num * ((float)aInstance.AutoDisplacement.X * 0.01f) - (float)aInstance.AutoDisplacementExtraParallax.X * 0.01f * (float)aCameraInfo.X) % width;
                }
                if (height > 0)
                {
                    float num2 = aTimeValue % (float)this.mEffect.Bounds.Height * 60f;
                    screenPos.Y += (int)(num2 * ((float)aInstance.AutoDisplacement.Y * 0.01f) - (float)aInstance.AutoDisplacementExtraParallax.Y * 0.01f * (float)aCameraInfo.Y) % height;
                }
                this.mEffectPlayer.Draw(g, screenPos, scale, 0f, aInstance.Color, IxnoNix.Core.MathBasics.GetValueFromByte(aInstance.Alpha), null, new IxnoNix.Core.Perspective.Function(CollageBackground.ParticleEffectObjectSample.Perspective));
            }
            /// <summary>
            /// Flattens particle positions to 2D through Get2D, passed to the player's Draw as its
            /// perspective function.
            /// </summary>
            private static IxnoNix.Core.Coord2D Perspective(IxnoNix.Core.Coord3D aPos)
            {
                return aPos.Get2D();
            }
            public string GetParamsInfo(CollageBackground.ObjectInstance aInstance)
            {
                return string.Concat(new object[]
				{
					"AUTO_SCROLL: ",
					aInstance.AutoDisplacement.X.ToString(),
					",",
					aInstance.AutoDisplacement.Y.ToString(),
					"\nAUTO_SCROLL_PARALLAX: ",
					aInstance.AutoDisplacementExtraParallax.X.ToString(),
					",",
					aInstance.AutoDisplacementExtraParallax.Y.ToString(),
					"\nCOLOR: ",
					aInstance.Color.ToStringHexRGB(),
					"\nALPHA: ",
					aInstance.Alpha,
					"\nBLEND: ",
					aInstance.Blend,
					"\nFLIPS: ",
					this.GetFlipString(aInstance.IntParam),
					"\nSCALE: ",
					aInstance.ScaleX,
					" x ",
					aInstance.ScaleY,
					"\nSLOPE: ",
					aInstance.SlopeH,
					", ",
					aInstance.SlopeV
				});
            }
            private string GetFlipString(int aFlip)
            {
                if (aFlip == 0)
                {
                    return "NONE";
                }
                if (aFlip == 1)
                {
                    return "H";
                }
                if (aFlip == 2)
                {
                    return "V";
                }
                if (aFlip == 3)
                {
                    return "H-V";
                }
                return "UNKNOW(" + aFlip + ")";
            }
            /// <summary>
            /// Also clears IntParam2, unlike the animation sample's reset.
            /// </summary>
            public void ResetParams(CollageBackground.ObjectInstance aInstance)
            {
                aInstance.IntParam = 0;
                aInstance.IntParam2 = 0;
                aInstance.Color = IxnoNix.Core.Palette.WHITE;
                aInstance.Alpha = 255;
            }
            public bool IsUpdateable
            {
                get
                {
                    return true;
                }
            }
            public bool UseEvents
            {
                get
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Contract for anything an ObjectInstance can draw. UsageCount is written by
        /// CollageBackground.Optimize, and IsUpdateable and UseEvents decide which of its lists a
        /// used sample joins.
        /// </summary>
        public interface IObjectSample
        {
            string Name { get; }
            IxnoNix.Core.Rectangle GetBounds(CollageBackground.ObjectInstance aInstance);
            void Reset();
            void Update(float aDelta);
            void MakeEvent(string aEvent);
            void Draw(IxnoNix.Framework.Utils.Painter g, CollageBackground.ObjectInstance aInstance, IxnoNix.Core.Coord2D aCameraInfo, float aTimeValue);
            string GetParamsInfo(CollageBackground.ObjectInstance aInstance);
            void ResetParams(CollageBackground.ObjectInstance aInstance);
            int UsageCount { get; set; }
            bool IsUpdateable { get; }
            bool UseEvents { get; }
        }
    }
}
