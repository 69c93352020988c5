using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Linq;
using System.Globalization;

using IxnoNix.Core;

namespace IxnoNix.Framework.Utils.Tiles
{
    public class TileMap : Asset
    {
        #region Delegates

        public delegate Coord2D GetOffsetFunction(Coord2D aTilePos, Coord2D aCurrentDrawPos);

        #endregion

        #region Member Variables

        /// <summary>
        /// The TileSet that should be used. This field will be ignored if the using the tileset of this file was requested in the constructor.
        /// It must be loaded before the TileMap is loaded.
        /// </summary>
        TileSet mCustomTileset = null;

        /// <summary>
        /// Whether these tilesets (checked on their file path) should not be loaded iff using own tilesets was requested in the constructor.
        /// </summary>
        string[] mIgnoredTilesets = null;

        /// <summary>
        /// Whether these layers (checked on their name) should not be loaded.
        /// </summary>
        string[] mIgnoredLayers = null;

        #endregion

        #region Properties

        /// <summary>
        /// Grid Size in Tiles
        /// </summary>
        public Coord2D GridSize { get { return mGridSize; } }

        /// <summary>
        /// Number of Tile Columns.
        /// </summary>
        public int Columns { get { return GridSize.X; } }

        /// <summary>
        /// Number of Tile Rows.
        /// </summary>
        public int Rows { get { return GridSize.Y; } }

        /// <summary>
        /// The Tile-Map's Width in Pixels
        /// </summary>
        public int Width { get { return GridSize.X * mTileSize.X; } }

        /// <summary>
        /// The Tile-Map's Height in Pixels
        /// </summary>
        public int Height { get { return GridSize.Y * mTileSize.Y; } }

        /// <summary>
        /// The the map's tile size in pixels.
        /// </summary>
        public Coord2D TileSize { get { return mTileSize; } }

        /// <summary>
        /// The properties of this map.
        /// </summary>
        public Dictionary<string, string> Properties { get { return mProperties; } }

        /// <summary>
        /// All tiles that can be used in the TileLayers. The first entry is null and represents the empty tile.
        /// </summary>
        public TileData[] Tiles { get; private set; }

        #endregion

        string mPath = "";
        bool mUseOwnTileSets = true;
        bool mUseDefaultProperties = true;

        Coord2D mGridSize = new Coord2D();
        Coord2D mTileSize = new Coord2D();

        Dictionary<string, string> mProperties = new Dictionary<string, string>();

        List<TileSet> mTilesetEntries = new List<TileSet>();

        List<TileLayer> mTileLayers = new List<TileLayer>();
        List<ObjectLayer> mObjectLayers = new List<ObjectLayer>();

        Dictionary<string, TileLayer> mTileLayersByName = new Dictionary<string, TileLayer>();
        Dictionary<string, ObjectLayer> mObjectsLayersByName = new Dictionary<string, ObjectLayer>();

        /// <summary>
        /// Creates a <see cref="TileMap"/> that will use the specified TileSet.
        /// The custom tile set must be loaded before this map is loaded.
        /// </summary>
        /// <param name="aPath">The map's file path.</param>
        /// <param name="aCustomTileset">The custom <see cref="TileSet"/>.</param>
        public TileMap(string aPath, TileSet aCustomTileset)
        {
            mPath = aPath;
            mUseOwnTileSets = false;
            mUseDefaultProperties = true;

            mCustomTileset = aCustomTileset;

            Info = "Loaded from: " + aPath + " with CustomTileset: " + aCustomTileset.Info;
        }

        public TileMap(string aPath, bool aUseOwnTilesets, bool aUseDefaultProperties)
        {
            mPath = aPath;
            mUseOwnTileSets = aUseOwnTilesets;
            mUseDefaultProperties = aUseDefaultProperties;

            Info = "Loaded from: " + mPath;
        }

        public TileMap(string aPath)
        {
            mPath = aPath;
            mUseOwnTileSets = true;
            mUseDefaultProperties = true;         

            Info = "Loaded from: " + mPath;
        }

        #region Getters

        public ObjectLayer GetObjectLayerByName(String aName, bool aSafe = false)
        {
            if (aSafe)
            {
                ObjectLayer layer;
                mObjectsLayersByName.TryGetValue(aName, out layer);
                return layer;
            }
            else
                return mObjectsLayersByName[aName];
        }

        public TileLayer GetTileLayerByName(String aName, bool aSafe = false)
        {
            if (aSafe)
            {
                TileLayer layer;
                mTileLayersByName.TryGetValue(aName, out layer);
                return layer;
            }
            else
                return mTileLayersByName[aName];
        }

        public bool ContainsTileLayer(String aTileLayerName)
        {
            return mTileLayersByName.ContainsKey(aTileLayerName);
        }

        public bool ContainsObjectLayer(String aObjectLayerName)
        {
            return mObjectsLayersByName.ContainsKey(aObjectLayerName);
        }

        public TileLayer[] GetTileLayers()
        {
            return mTileLayers.ToArray();
        }

        public TileData GetTile(int aTileId)
        {
            return Tiles[aTileId];
        }

        public TileData GetTile(String aLayerName, int x, int y)
        {
            return Tiles[GetTileLayerByName(aLayerName).GetTileAt(x, y).Id];
        }

        #endregion

        protected override void OnLoad()
        {
            if (mPath != "")
                ReadTmxFile();
        }

        protected override void OnDispose()
        {
            Properties.Clear();

            if (mUseOwnTileSets)
                foreach (TileSet set in mTilesetEntries)
                    set.Dispose();
            mTilesetEntries.Clear();
            mTileLayers.Clear();
            mObjectLayers.Clear();

            mTileLayersByName.Clear();
            mObjectsLayersByName.Clear();
        }

        private void ReadTmxFile()
        {
            XmlDocument doc = PathIndexer.GetXml(PathIndexer.GetPath(mPath, true));
            XmlNode rootNode = doc.GetElementsByTagName("map")[0];
            ReadMapNode(rootNode);
            foreach (XmlNode n in rootNode)
            {
                switch (n.Name)
                {
                    case "tileset":
                        if (!mUseOwnTileSets) break;
                        ReadTilesetNode(n);
                        break;
                    case "layer":
                        ReadLayerNode(n);
                        break;
                    case "properties":
                        ReadProperties(n);
                        break;
                    case "objectgroup":
                        ReadObjectGroup(n);
                        break;
                }
            }

            //Sets the tiles. Null represents an empty tile.
            {
                List<TileData> buffer = new List<TileData>();

                buffer.Add(null);

                if (mUseOwnTileSets)
                {
                    foreach (TileSet set in mTilesetEntries)
                    {
                        set.Load();

                        //Adds the tileset tiles
                        buffer.AddRange(set.Tiles);
                    }
                }
                else if (mCustomTileset != null)
                {
                    if (!mCustomTileset.IsLoaded)
                        throw new Exception("The Custom Tileset must be loaded before loading this TileMap.");
                    //Added the tileset tiles
                    buffer.AddRange(mCustomTileset.Tiles);
                }

                //Copie le contenu du tampon dans un tableau plus efficace. Ce tableau ne devra donc pas \uFFFCtre modifie ensuite.
                Tiles = buffer.ToArray();

                //vide le tampon.
                buffer.Clear();
            }
        }

        private void ReadObjectGroup(XmlNode n)
        {
            ObjectLayer layer = new ObjectLayer();
            layer.Name = n.Attributes["name"].Value;

            //<properties>, <object>...
            for (int i = 0; i < n.ChildNodes.Count; i++)
            {
                XmlNode child = n.ChildNodes[i];
                if (child.Name == "object")
                {
                    //Object
                    ObjectLayer.Object obj = new ObjectLayer.Object();
                    obj.Name = child.Attributes["name"] != null ? child.Attributes["name"].Value : "";
                    obj.Type = child.Attributes["type"] != null ? child.Attributes["type"].Value : "";
                    int lX = int.Parse(child.Attributes["x"].Value);
                    int lY = int.Parse(child.Attributes["y"].Value);

                    if (child.Attributes["gid"] != null) //Tile object
                    {
                        obj.ShapeType = ObjectLayer.Object.SHAPE_TYPE.TILE_STAMP;
                        obj.Rectangle = new Rectangle(lX, lY, TileSize.X, TileSize.Y);
                        obj.TileId = TileLayer.TData.CreateFromUInt(UInt32.Parse(child.Attributes["gid"].Value)).Id;
                    }
                    else if (child.Attributes["width"] != null) //Rectangle object
                    {
                        obj.ShapeType = ObjectLayer.Object.SHAPE_TYPE.RECTANGLE;
                        obj.Rectangle = new Rectangle(
                            lX,
                            lY,
                            int.Parse(child.Attributes["width"].Value),
                            int.Parse(child.Attributes["height"].Value));
                    }
                    else
                    {
                        obj.Rectangle = new Rectangle(lX, lY, 0, 0);
                    }

                    for (int c = 0; c < child.ChildNodes.Count; c++)
                    {
                        //<polygon>, <properties>
                        XmlNode lChild = child.ChildNodes[c];
                        if (lChild.Name == "polygon")
                        {
                            obj.ShapeType = ObjectLayer.Object.SHAPE_TYPE.POLYGON;
                        }
                        else if (lChild.Name == "polyline")
                        {
                            obj.ShapeType = ObjectLayer.Object.SHAPE_TYPE.POLY_LINE;
                        }
                        else if (lChild.Name == "ellipse")
                        {
                            obj.ShapeType = ObjectLayer.Object.SHAPE_TYPE.ELLIPSE;
                        }
                        else if (lChild.Name == "properties")
                        {
                            for (int k = 0; k < lChild.ChildNodes.Count; k++)
                            {
                                //<property>
                                XmlNode lPrn = lChild.ChildNodes[k];
                                if (lPrn.Name == "property")
                                {
                                    obj.Properties.Add(lPrn.Attributes["name"].Value, lPrn.Attributes["value"].Value);
                                }
                            }
                        }

                        if (lChild.Name == "polyline" ||
                            lChild.Name == "polygon")
                        {
                            string[] lPoints = lChild.Attributes["points"].Value.Split(' ');
                            foreach (string lP in lPoints)
                            {
                                String[] lPoint = lP.Split(',');
                                obj.Points.Add(new Coord2D(int.Parse(lPoint[0]), int.Parse(lPoint[1])));
                            }
                        }
                    }

                    layer.Objects.Add(obj);
                }
                else if (child.Name == "properties")
                {
                    //Layer's properties
                    for (int j = 0; j < child.ChildNodes.Count; j++)
                    {
                        XmlNode n3 = child.ChildNodes[j];
                        if (n3.Name == "property")
                        {
                            layer.Properties.Add(n3.Attributes["name"].Value, n3.Attributes["value"].Value);
                        }
                    }
                }
            }

            mObjectLayers.Add(layer);
            mObjectsLayersByName[layer.Name] = layer;
        }

        private void ReadProperties(XmlNode n)
        {
            //Reads the map properties
            for (int i = 0; i < n.ChildNodes.Count; i++)
            {
                XmlNode n2 = n.ChildNodes[i];
                if (n2.Name == "property")
                {
                    Properties.Add(n2.Attributes["name"].Value, n2.Attributes["value"].Value);
                }
            }

            if (mUseDefaultProperties)
            {
                //Reads the ignored layers
                {
                    String buffer = null;

                    Properties.TryGetValue("ignored_layers", out buffer);

                    if (buffer != null)
                    {
                        mIgnoredLayers = buffer.Split(',');
                    }
                }
                //Reads the ignored tilesets
                {
                    String buffer = null;

                    Properties.TryGetValue("ignored_tilesets", out buffer);

                    if (buffer != null)
                    {
                        mIgnoredTilesets = buffer.Split(',');
                    }
                }
            }
        }

        private void ReadMapNode(XmlNode n)
        {
            //We read only orientation=orthogonal at the moment.
            if (n.Attributes["orientation"].Value != "orthogonal")
            {
                throw new NotImplementedException("Only supports orthogonal maps yet.");
            }

            //Grid size : number of tiles.
            mGridSize.X = int.Parse(n.Attributes["width"].Value);
            mGridSize.Y = int.Parse(n.Attributes["height"].Value);

            //Tile size in pixels : the size of a tile
            mTileSize.X = int.Parse(n.Attributes["tilewidth"].Value);
            mTileSize.Y = int.Parse(n.Attributes["tileheight"].Value);
        }

        private void ReadTilesetNode(XmlNode n)
        {
            if (!mUseOwnTileSets)
                return;

            string tilesetPath = n.Attributes["source"].Value;

            //We check if the file and its tiles should be ignored
            bool ignore = mUseDefaultProperties && mIgnoredTilesets != null && mIgnoredTilesets.Contains(tilesetPath);

            string base_path = Path.GetDirectoryName(mPath);
            string final_tileset_path = Path.Combine(base_path, tilesetPath);
            mTilesetEntries.Add(new TileSet(final_tileset_path, ignore));
        }

        private void ReadLayerNode(XmlNode n)
        {
            string lLayerName = n.Attributes["name"].Value;

            //check if the layer should be ignored
            bool ignore = (mUseDefaultProperties && mIgnoredLayers != null && mIgnoredLayers.Contains(lLayerName));

            if (ignore)
                return;

            TileLayer layer = new TileLayer(GridSize.X, GridSize.Y);

            layer.Name = lLayerName;

            foreach (XmlNode childNode in n.ChildNodes)
            {
                if (childNode.Name == "data")
                {
                    if (childNode.Attributes["encoding"].Value != "csv")
                    {
                        throw new NotImplementedException("Only supports csv encoding yet.");
                    }
                    string lDataStr = childNode.InnerText.Trim(' ', '\n');
                    string[] lStrs = lDataStr.Split(',');
                    for (int i = 0; i < lStrs.Length; i++)
                    {
                        UInt32 lId = 0;
                        UInt32.TryParse(lStrs[i], out lId);

                        //Adds the layer's tile
                        layer.SetTileAt(
                            (i % layer.Columns),
                             i / layer.Columns,
                            TileLayer.TData.CreateFromUInt(lId));
                    }
                }
                else if (childNode.Name == "properties")
                {
                    //Adds the layer's properties
                    for (int i = 0; i < childNode.ChildNodes.Count; i++)
                    {
                        XmlNode n2Child = childNode.ChildNodes[i];
                        if (n2Child.Name == "property")
                        {
                            layer.Properties.Add(n2Child.Attributes["name"].Value, n2Child.Attributes["value"].Value);
                        }
                    }
                }
            }

            mTileLayers.Add(layer);
            mTileLayersByName[layer.Name] = layer;
        }

        #region Painting

        /// <summary>
        /// Un \uFFFDventuel d\uFFFDcalage pour les tuiles en pixels en fonction de leur position dans la grille.
        /// </summary>
        /// <param name="aTilePos"></param>
        /// <param name="aCurrentDrawPos"></param>
        /// <returns></returns>
        public static Coord2D GetZero(Coord2D aTilePos, Coord2D aCurrentDrawPos)
        {
            return Coord2D.Zero;
        }

        #region PaintAllLayers

        /// <summary>
        /// Paints the entite tiled map.
        /// </summary>
        /// <param name="p">The GraphicsWrapper that will do the rendering.</param>
        public void PaintAllLayers(Painter p, int aX, int aY, Rectangle aRect, bool aLoopH, bool aLoopV, int[] aOffsetByTileId)
        {
            foreach (TileLayer layer in mTileLayers)
            {
                PaintLayer(p, layer, aX, aY, aRect, aLoopH, aLoopV, Palette.WHITE, 1f, aOffsetByTileId, null, 4, Palette.BLACK, null);
            }
        }

        #endregion

        #region PaintLayer

        public void PaintLayer(Painter p, String aLayerName, int aX, int aY, Rectangle aRect, bool aLoopH, bool aLoopV, Color aColor, float aAlpha, int[] aOffsetByTileId, int aShadeLevel, Color aShadeColor)
        {
            PaintLayer(p, GetTileLayerByName(aLayerName), aX, aY, aRect, aLoopH, aLoopV, aColor, aAlpha, aOffsetByTileId, null, aShadeLevel, aShadeColor, null);
        }

        public void PaintLayer(Painter p, String aLayerName, int aX, int aY, Rectangle aRect, bool aLoopH, bool aLoopV, Color aColor, float aAlpha, int[] aOffsetByTileId, Transformation[,] aTransformationByCoord, int aShadeLevel, Color aShadeColor)
        {
            PaintLayer(p, GetTileLayerByName(aLayerName), aX, aY, aRect, aLoopH, aLoopV, aColor, aAlpha, aOffsetByTileId, aTransformationByCoord, aShadeLevel, aShadeColor, null);
        }

        public void PaintLayer(Painter p, TileLayer aLayer, int aX, int aY, Rectangle aRect, bool aLoopH, bool aLoopV, Color aColor, float aAlpha, int[] aOffsetByTileId, int aShadeLevel, Color aShadeColor)
        {
            PaintLayer(p, aLayer, aX, aY, aRect, aLoopH, aLoopV, aColor, aAlpha, aOffsetByTileId, null, aShadeLevel, aShadeColor, null);
        }
        #region Main Culprit

        /// <summary>
        /// Paints one layer of the tiled map. In most cases there is only one layer. Layers could be used for bucket drawing and independent manipulation.
        /// </summary>
        /// <param name="aLayer">The layer to be painted. Could be retrieved with GetTileLayerByName</param>
        /// <param name="p">The graphics wrapper that will do the rendering.</param>
        /// <param name="aX">The x position to draw the layer at (0 is left).</param>
        /// <param name="aY">The y position to draw the layer at  (0 is top).</param>
        /// <param name="aRect">The rectangle that the layer will be drawn within. Useful for clipping. Scrolling for example could be implemented using this parameter.</param>
        /// <param name="aLoopH">Whether the map should loop horically (so you can scroll around it).</param>
        /// <param name="aLoopV">Whether the map should loop vertically (so you can scroll around it).</param>
        /// <param name="aColor">The color to draw with (Color.White is no color filter).</param>
        /// <param name="aAlpha">The Alpha value to draw with (1.0f is 100% opacity)</param>
        /// <param name="aOffsetByTileId">An optional array of tile id offsets that should be added to every tile's id. The index of the array is the layer tile id.</param>
        /// <param name="aTransformationByCoord">An optional array of additional transformations for every tile. The indices are the tile coordinates in the map.</param>
        /// <param name="aShadeLevel">The distance in tiles from the boundary of the map at which the darker color will be fully the tint color</param>
        /// <param name="aShadeColor">The color that the outmost tiles will have when they are drawn in the the layer. It will fade from aColor at the inner tiles to aShadeColor at the outmost tiles</param>
        /// <param name="aOffsetFunction">An optional function that will give an offset for each tile. The parameters are the tile's coordinates in the tilemap and the grid coordinates at which it will be drawn. This is useful for creating "depth".</param>
        public void PaintLayer(Painter p, TileLayer aLayer, int aX, int aY, Rectangle aRect, bool aLoopH, bool aLoopV, Color aColor, float aAlpha, int[] aOffsetByTileId, Transformation[,] aTransformationByCoord, int aShadeLevel, Color aShadeColor, GetOffsetFunction aOffsetFunction)
        {
            //We compute it there so each rectangle size of pixel difference does not result into a full tile range contraction.
            float bX = mTileSize.X / 2f;
            float bY = mTileSize.Y / 2f;

            //We shift the drawing completely by its half size so that the tile sprites wont get painted at corners of tiles.
            //This is neccessary due to some optimizations of the painting algorithm.
            bX += aX - aRect.X;
            bY += aY - aRect.Y;

            //We compute the tile range in which the drawing should happen.
            //It is the range in which the frame lies for the x axis and the y axis respecitively.
            //We work in the full map grid space here through out the method. Tiled Looping will be
            //regarded as actually having a full tile rectangle which will mirror the map, being replaced by actual tiles when drawed, looping that way.
            // Rows -> the number of full rows intersected by the frame's height range
            // Columns -> the number of full columns intersected by the frame's width range.
            Rectangle lRangeRect = new Rectangle();
            lRangeRect.X = aRect.X / mTileSize.X; //division
            lRangeRect.Y = aRect.Y / mTileSize.Y; //division
            lRangeRect.Width = (aRect.Width / mTileSize.X) + 1; //Two divisions.
            lRangeRect.Height = (aRect.Height / mTileSize.Y) + 1;

            //This is the shade tint which will be applied depending on how far on the outisde the current tile is.
            int lShadeDistance = 0;
            //This is the final color that will be eventually sent into the Paint method of the tile.
            //It will be an interpolated color computed depending on the interpolation value and the original tint color.
            Color lTint = aColor;

            if (aOffsetFunction == null)
                aOffsetFunction = GetZero;

            #region Column Loop
            for (
                int lRow = lRangeRect.Y > 0 ? lRangeRect.Y : lRangeRect.Y - 1; //Subtract 1 so that the integer dvision wont get values closer to zero than -1.0f (because -0.2f would result to 0, which is not intended especially for looping behaviour).
                lRow <= lRangeRect.Bottom;
                lRow++ //row++
                )
            {
                int lTileRow;
                int lTileRowDistance;

                if (aLoopV)
                {
                    lTileRow = lRow % GridSize.Y;

                    if (lRow % GridSize.Y < 0)
                        lTileRow = GridSize.Y + lRow % GridSize.Y;
                    else
                        lTileRow = lRow % GridSize.Y;

                    lTileRowDistance = 0;
                }
                else
                {
                    if (lRow < 0)
                    {
                        lTileRow = 0;
                        lTileRowDistance = -lRow;
                    }
                    else if (lRow >= GridSize.Y)
                    {
                        lTileRow = GridSize.Y - 1;
                        lTileRowDistance = (lRow - (GridSize.Y - 1));
                    }
                    else
                    {
                        lTileRow = lRow;
                        lTileRowDistance = 0;
                    }
                }

                #region Row Loop
                for (
                    int lColumn = lRangeRect.X > 0 ? lRangeRect.X : lRangeRect.X - 1; //Subtract 1 so that the integer dvision wont get values closer to zero than -1.0f (because -0.2f would result to 0, which is not intended especially for looping behaviour).
                    lColumn <= lRangeRect.Right; //While each column is inside the range rect.
                    lColumn++ //column++
                    )
                {
                    float lTileX = bX + lColumn * TileSize.X;
                    float lTileY = bY + lRow * TileSize.Y;

                    //X: Get the layer's Tile Column Index
                    int lTileColumn = 0;

                    //To get the right hand tiles traversing horizontal looping beeing handled correctly, we need to set our iterator into
                    //a non-congruent state modulo the column count after handling the event that the column iterator becomes negative, because we will also use use it to compute the offset.
                    //Beside this special behaviour, we want the column iterator to stay in congruent non-negative state with looping before and after showing it (so we can use it without modulating) and level out after.

                    if (aLoopH)
                    {
                        //Here we are here because we want a fully looped map and set the tile and column iterator accordingly either to a negative or positive form.
                        if (lColumn % GridSize.X < 0)
                            lTileColumn = GridSize.X + lColumn % GridSize.X;
                        else
                            lTileColumn = (lColumn % GridSize.X);

                        //A map that is completly looped does not have a left hand side so there is no need to add any shade level effects.
                        //Getting closer to the right side would also not make any sense.
                        lShadeDistance = lTileRowDistance;
                    }
                    else
                    {
                        //Scrolling is off, which would mean to make sure that the iterator and tile index are always non-negative and do not exceed their boundary.
                        //Yes, comparing iterators with bounds is not performance-optimal but we take this to overhead to make the code readable.
                        if (lColumn < 0)
                        {
                            lTileColumn = 0;
                            lShadeDistance = Math.Max(-lColumn, lTileRowDistance);
                        }
                        else if (lColumn >= GridSize.X)
                        {
                            lTileColumn = GridSize.X - 1;
                            lShadeDistance = Math.Max(lColumn - (GridSize.X - 1), lTileRowDistance);
                        }
                        else
                        {
                            //Nothing is out of bounds, everything is simple
                            lTileColumn = lColumn;
                            lShadeDistance = lTileRowDistance;
                        }
                    }

                    //Offset
                    Coord2D lOffset = aOffsetFunction.Invoke(new Coord2D(lTileColumn, lTileRow), new Coord2D(lColumn, lRow));

                    lTileX += lOffset.X;
                    lTileY += lOffset.Y;

                    TileLayer.TData lData = aLayer.GetTileAt(lTileColumn, lTileRow);

                    //There was a tile at this position
                    if (!lData.IsEmpty)
                    {
                        TileData lDataImage = Tiles[lData.Id + (aOffsetByTileId == null ? 0 : aOffsetByTileId[lData.Id])];
                        if (lDataImage.Visible)
                        {
                            #region Shade Level

                            if (aShadeLevel > 0 && lShadeDistance > 0) //we need an shade effect which is beyond the center (determined by shadeLevel).
                            {
                                //Interpolates the tint color between the original tint color and the SHADE tint in respect to the shade level (distance from the boundary)
                                //lShadeDistance: represents the tile distance of the current tile to the boundary of the map.
                                lTint = Color.BlendTint(aColor, aShadeColor, Interpolation.EaseOutQuad(Math.Min(lShadeDistance, aShadeLevel) / (float)aShadeLevel));
                            }
                            else //We are inside the map, so we will still use the tint color
                                lTint = aColor;

                            #endregion

                            #region Transformations

                            if (aTransformationByCoord != null)
                            {
                                //This is the additional transformation
                                Transformation lTrans = aTransformationByCoord[lTileColumn, lTileRow];

                                p.DrawImage(
                                    lDataImage.Image,
                                    lTileX + lTrans.X,
                                    lTileY + lTrans.Y,
                                    lData.Scale.X * lTrans.ScaleX,
                                    lData.Scale.Y * lTrans.ScaleY,
                                    lData.Rotation + lTrans.Rotation,
                                    lTint,
                                    aAlpha);
                            }
                            else
                            {
                                //Here we just  draw the very simple image.
                                p.DrawImage(
                                    lDataImage.Image,
                                    lTileX,
                                    lTileY,
                                    lData.Scale.X,
                                    lData.Scale.Y,
                                    lData.Rotation,
                                    lTint,
                                    aAlpha);
                            }
                            #endregion

                        }
                    }
                }
                #endregion
            }
            #endregion
        }
        #endregion

        #endregion

        #region PaintObjectLayer

        /// <summary>
        /// Paints one object layer.
        /// </summary>
        /// <param name="p">The Painter that will do the rendering.</param>
        /// <param name="aLayer">The object layer. Use GetObjectLayerByName to retrieve the layer.</param>
        /// <param name="aX">The x position to draw the layer at</param>
        /// <param name="aY">The y position to draw the layer at</param>
        /// <param name="aRect">The rectangle in pixel to be drawn. Should mostly just the size of the screen.</param>
        public void PaintObjectLayer(Painter p, ObjectLayer aLayer, int aX, int aY, Rectangle aRect)
        {
            aLayer.PaintObjects(p, Tiles, aRect.X, aRect.Y);
        }
        #endregion

        #endregion

        #region Data Structures

        /// <summary>
        /// A sublayer of the map. These layers lie one above another. Objects could be bounded to a specific layer (where they are painted on smth.)
        /// </summary>
        public class TileLayer
        {
            #region Properties

            public String Name
            {
                get
                {
                    return mName;
                }
                set
                {
                    mName = value;
                }
            }

            public Dictionary<String, String> Properties
            {
                get
                {
                    return mProperties;
                }
            }
            
            public TData[,] TileData { get { return mTData; } }

            public int Columns { get; private set; }

            public int Rows { get; private set; }

            #endregion

            String mName = "";
            Dictionary<String, String> mProperties = new Dictionary<string, string>();

            public TData GetTileAt(int aX, int aY)
            {
                return mTData[aX, aY];
            }

            public void SetTileAt(int aX, int aY, TData aTileData)
            {
                mTData[aX, aY] = aTileData;
            }

            TData[,] mTData;

            public TileLayer(int aColumns, int aRows)
            {
                this.Columns = aColumns;
                this.Rows = aRows;
                mTData = new TData[aColumns, aRows];
            }

            /// <summary>
            /// A specifc data of a Tile.
            /// This Structure is primitive because it has already its optimum amount of memory space.
            /// </summary>
            public struct TData
            {
                int mId;

                /// <summary>
                /// Contains Scale in X and Y direction. This allows also for flipping because flipping is achieved by using negative values in scaling.
                /// </summary>
                Vector2D mScale;

                /// <summary>
                /// Only allowed multiples of Pi/2.0f.
                /// </summary>
                float mRotation;

                public int Id
                {
                    get { return mId; }
                    set { mId = value; }
                }

                public Vector2D Scale
                {
                    get { return mScale; }
                    set { mScale = value; }
                }

                public bool FlipH
                {
                    get { return mScale.X < 0.0f; }
                }

                public bool FlipV
                {
                    get { return mScale.Y < 0.0f; }
                }

                public float Rotation
                {
                    get { return mRotation; }
                    set { mRotation = value; }
                }

                public TData(int aId, bool aFlipH, bool aFlipV, float aRotation)
                {
                    mId = aId;

                    mScale = new Vector2D(aFlipH ? -1.0f : 1.0f, aFlipV ? -1.0f : 1.0f);

                    mRotation = aRotation;
                }

                public bool IsEmpty { get { return this.mId == 0; } }

                //Used for debugging
                public override string ToString()
                {
                    return IsEmpty ?
                        "TData(EMPTY)" :
                        String.Format("TData(id = {0}, flip = {1}, rot = {2})",
                            this.mId,
                            FlipH || FlipV ? (FlipH && FlipV ? "hv" : (FlipH ? "h" : "v")) : "none",
                            (int)MathBasics.RadToDeg( this.mRotation));
                }

                //TMX Flips and Rotations
                internal static TData CreateFromUInt(UInt32 id)
                {
                    //There are max. 8 permutations of bits on of 3 bits.
                    //Bit 29 is for horizontal flip (rotation by -90 degree)
                    //Bit 30 is for vertical flip (rotation by 90 degree)
                    //Bit 31 is for diagonal mode flip (rotation by 180 degree)
                    bool[] lBits =
                    {
                            MathBasics.GetBitIndex(id, 29),
                            MathBasics.GetBitIndex(id, 30),
                            MathBasics.GetBitIndex(id, 31),
                    };
                    int lBt = MathBasics.GetIntFromBits(lBits);
                    bool lfH = false;
                    bool lfV = false;
                    bool lfR = false;
                    switch (lBt)
                    {
                        case 1: //diagonal only : RV
                            lfR = true;
                            lfV = true;
                            break;
                        case 2: //vertical only : V
                            lfV = true;
                            break;
                        case 3: //vertical and diagonal : RHV
                            lfR = true;
                            lfV = true;
                            lfH = true;
                            break;
                        case 4: //horizontal only : H
                            lfH = true;
                            break;
                        case 5: //horizontal and diagonal : R
                            lfR = true;
                            break;
                        case 6: //horizontal and vertical:  HV
                            lfH = true;
                            lfV = true;
                            break;
                        case 7: //horizontal and vertical and diagonal: RH
                            lfR = true;
                            lfH = true;
                            break;
                    }

                    return new TData((int)(id % 65536U), lfH, lfV, lfR ? (float)(Math.PI / 2.0f) : 0.0f);
                }

                /// <summary>
                /// A data instance wich represents the empty tile.
                /// </summary>
                public static TData Empty
                {
                    get
                    {
                        return new TData(0, false, false, 0.0f);
                    }
                }
            }
        }

        public class ObjectLayer
        {
            #region Properties

            public String Name
            {
                get
                {
                    return mName;
                }
                set
                {
                    mName = value;
                }
            }

            public Color Color
            {
                get
                {
                    return mColor;
                }
                set
                {
                    mColor = value;
                }
            }

            public Dictionary<String, String> Properties
            {
                get
                {
                    return mProperties;
                }
            }

            public List<Object> Objects
            {
                get
                {
                    return mObjects;
                }
            }

            #endregion
            #region Members
            String mName = "";
            Color mColor = new Color();
            Dictionary<String, String> mProperties = new Dictionary<string, string>();
            List<Object> mObjects = new List<Object>();
            #endregion
            public void PaintObjects(Painter g, TileData[] aTileData, int aScrollX, int aScrollY)
            {
                foreach (var o in mObjects)
                    o.Paint(g, aTileData, o.Pos.X - aScrollX, o.Pos.Y - aScrollY, o.TileId != 0 ? Palette.WHITE : Palette.BLUE, Palette.WHITE, 1.0f);
            }

            public class Object
            {
                #region Properties
                public String Name
                {
                    get
                    {
                        return mName;
                    }
                    set
                    {
                        mName = value;
                    }
                }

                public String Type
                {
                    get
                    {
                        return mType;
                    }
                    set
                    {
                        mType = value;
                    }
                }

                public SHAPE_TYPE ShapeType
                {
                    get
                    {
                        return mShapeType;
                    }
                    set
                    {
                        mShapeType = value;
                    }
                }

                public Dictionary<String, String> Properties
                {
                    get
                    {
                        return mProperties;
                    }
                }

                public Rectangle Rectangle
                {
                    get
                    {
                        return mRectangle;
                    }
                    set
                    {
                        mRectangle = value;
                    }
                }

                public Coord2D Pos
                {
                    get
                    {
                        return new Coord2D(mRectangle.X, mRectangle.Y);
                    }
                    set
                    {
                        mRectangle.X = value.X;
                        mRectangle.Y = value.Y;
                    }
                }

                public int TileId
                {
                    get
                    {
                        return mTileId;
                    }
                    set
                    {
                        mTileId = value;
                    }
                }

                public List<Coord2D> Points
                {
                    get
                    {
                        return mPoints;
                    }
                    set
                    {
                        mPoints = value;
                    }
                }
                public enum SHAPE_TYPE
                { RECTANGLE, TILE_STAMP, POLY_LINE, POLYGON, ELLIPSE }
                #endregion
                #region Members

                String mName = "";
                String mType = "";
                SHAPE_TYPE mShapeType;
                Dictionary<String, String> mProperties = new Dictionary<string, string>();
                Rectangle mRectangle = new Rectangle();
                int mTileId = 0;
                List<Coord2D> mPoints = new List<Coord2D>();
                #endregion
                public void Paint(Painter g, TileData[] aTileData, int aX, int aY, Color aFillColor, Color aLineColor, float aAlpha)
                {
                    switch (ShapeType)
                    {
                        case SHAPE_TYPE.RECTANGLE:
                            {
                                g.DrawRectangleWithOutline(
                            new Rectangle(aX, aY, mRectangle.Width, mRectangle.Height),
                            aFillColor,
                            aLineColor,
                            aAlpha);
                                break;
                            }

                        case SHAPE_TYPE.TILE_STAMP:
                            {
                                g.DrawImage(
                                    aTileData[this.TileId].Image,
                                    aX,
                                    aY,
                                    1f,
                                    1f,
                                    0,
                                    aFillColor,
                                    aAlpha);
                                break;
                            }
                        default:
                            { //Polygon
                                int lP = 1;
                                for (; lP < Points.Count; lP++)
                                    g.DrawLine(
                                        Points[lP - 1].ToVector2D() + new Vector2D(aX, aY),
                                        Points[lP].ToVector2D() + new Vector2D(aX, aY),
                                        aLineColor,
                                        aAlpha);

                                if (Points.Count > (mShapeType == SHAPE_TYPE.POLYGON ? 2 : 1))
                                {
                                    if (mShapeType == SHAPE_TYPE.POLYGON)
                                        g.DrawLine(
                                        Points[lP - 1].ToVector2D() + new Vector2D(aX, aY),
                                        Points[0].ToVector2D() + new Vector2D(aX, aY),
                                        aLineColor,
                                        aAlpha);
                                }
                            }
                            break;
                    }
                }

                public int GetSafeIntProp(String aPropertyName, int aDefaultValue)
                {
                    int lI = aDefaultValue;
                    if (mProperties.ContainsKey(aPropertyName))
                        int.TryParse(mProperties[aPropertyName], out lI);
                    return lI;
                }

                public float GetSafeFloatProp(String aPropertyName, float aDefaultValue)
                {
                    float lF = aDefaultValue;
                    if (mProperties.ContainsKey(aPropertyName))
                        float.TryParse(mProperties[aPropertyName], NumberStyles.Float, CultureInfo.InvariantCulture, out lF);
                    return lF;
                }

                public String GetSafeStringProp(String aPropertyName, String aDefaultValue = "")
                {
                    if (mProperties.ContainsKey(aPropertyName))
                        return mProperties[aPropertyName];
                    return aDefaultValue;
                }
            }
        }

        #endregion
    }
}
