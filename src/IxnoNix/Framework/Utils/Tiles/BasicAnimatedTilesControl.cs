using System;
using System.Collections.Generic;
using System.Linq;


namespace IxnoNix.Framework.Utils.Tiles
{
    
    
    
    /// <summary>
    /// This class is just a container for animating tiles.
    /// It has a built-in simple animator. If you need a more complex structure, 
    /// you can derive this class or use another reference as base to make another class.
    /// This class only animates within an integer pixel unit. You see freezes sometime with non-integer animations.
    /// You also can change your basis of update here. Other choice is to give it in Update() function. 
    /// In that case, you will not need any object refernce.
    /// </summary>
    public class BasicAnimatedTilesControl : IUpdateable, IResetable
    {
        private float mTime = 0;

        
        /// <summary>
        /// One slot per tile id, holding that tile's current pixel offset. Tiles without an
        /// "animated" property keep 0.
        /// </summary>
        private int[] mIdOffsets;


        private struct IdAnimationDef
        {

            public int Id { get; set; }

            public int OffsetUnit { get; set; }

            public int FrameCount { get; set; }

            public float FrameTime { get; set; }
        }

        private List<IdAnimationDef> mIdAnimations = new List<BasicAnimatedTilesControl.IdAnimationDef>();

        
        public BasicAnimatedTilesControl(TileMap aTileMap)
        {
            mIdOffsets = new int[aTileMap.Tiles.Count()];
            // Starts at 1, so tile 0 is never animated and its offset stays 0.
            for (int i = 1; i < aTileMap.Tiles.Count(); i++)
            {
                TileData tile = aTileMap.Tiles[i];
                if (tile.Properties.ContainsKey("animated"))
                {
                    IdAnimationDef animDef = new IdAnimationDef();
                    animDef.Id = i;
                    
                    string animPros = tile.Properties["animated"];
                    // An empty "animated" value means the three settings come from the separate
                    // "offsetUnit", "frameCount" and "frameTime" properties instead.
                    if (animPros != "")
                    {
                        string[] animParams = animPros.Split(',');
                        // Entries after the third are ignored.
                        if (animParams.Count() < 3)
                        {
                            throw new Exception("Missing parameter at \"animated\" property of tile Id: " + i + ". This property requires 3 parameters (offsetUnit,frameCount,frameTime)");
                        }
                        animDef.OffsetUnit = Int32.Parse(animParams[0]);
                        animDef.FrameCount = Int32.Parse(animParams[1]);
                        // InvariantCulture makes "0.25" parse the same under any locale.
                        animDef.FrameTime = float.Parse(animParams[2], System.Globalization.CultureInfo.InvariantCulture); 
                    }
                    else
                    {
                        if (tile.Properties.ContainsKey("offsetUnit"))
                        {
                            animDef.OffsetUnit = Int32.Parse(tile.Properties["offsetUnit"]);
                        }
                        else
                        {
                            throw new Exception("Missing parameter \"offsetUint\" at tile Id: " + i + ".");
                        }
                        
                        if (tile.Properties.ContainsKey("frameCount"))
                        {
                            animDef.FrameCount = Int32.Parse(tile.Properties["frameCount"]);
                        }
                        else
                        {
                            throw new Exception("Missing parameter \"frameCount\" at tile Id: " + i + ".");
                        }
                        
                        if (tile.Properties.ContainsKey("frameTime"))
                        {
                            animDef.FrameTime = float.Parse(tile.Properties["frameTime"], System.Globalization.CultureInfo.InvariantCulture); 
                        }
                        else
                        {
                            throw new Exception("Missing parameter \"frameTime\" at tile Id: " + i + ".");
                        }
                    }
                    mIdAnimations.Add(animDef);
                }
            }
        }

        
        public void Update(float aDelta)
        {
            mTime += aDelta;
            foreach (IdAnimationDef anim in mIdAnimations)
            {
                // The cast drops the fraction after the modulo, and the result is then scaled.
                // With mTime 1.3, FrameTime 0.25, FrameCount 4 and OffsetUnit 16: 5.2 % 4 = 1.2,
                // truncated to 1, so the offset is 16. FrameTime and FrameCount must be nonzero.
                mIdOffsets[anim.Id] = (int)((mTime / anim.FrameTime) % anim.FrameCount) * anim.OffsetUnit;
            }
        }

        
        public void Reset()
        {
            // Together with the zeroed offsets, this makes the next Update restart every animation
            // from frame 0.
            mTime = 0;
            for (int i = 0; i < mIdOffsets.Length; i++)
            {
                mIdOffsets[i] = 0;
            }
        }
        
       
        /// <summary>
        /// Returns the live array, not a copy. Callers see every Update, and writes to it change
        /// the control's state.
        /// </summary>
        public int[] IdOffsets
        {
            get
            {
                return mIdOffsets;
            }
        }
    }
}
