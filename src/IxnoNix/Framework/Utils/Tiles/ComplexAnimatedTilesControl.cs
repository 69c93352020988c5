using System;
using System.Collections.Generic;
using System.Linq;


namespace IxnoNix.Framework.Utils.Tiles
{
    
    
    /// <summary>
    /// This class is just a container for animating tiles.
    /// It has a built-in simple animator. If you need a more complex structure, 
    /// you can derive this class or use another reference as base to make another class.
    /// You also can change your basis of update here. Other choice is to give it in Update() function. 
    /// In that case, you will not need any object refernce.
    /// </summary>
    public class ComplexAnimatedTilesControl : IUpdateable, IResetable
    {
        
        private float mTime = 0;

        /// <summary>
        /// Unlike the basic control, this holds values taken straight from the sequence, not frame
        /// times a unit.
        /// </summary>
        private int[] mIdOffsets;


        /// <summary>
        /// One definition is shared by every tile id whose duration and sequence are identical, so
        /// those tiles animate in lockstep.
        /// </summary>
        private class IdAnimationDef
        {
            public int[] Anim;

            public List<int> Ids = new List<int>();

            public float FrameDuration = 1f / 60f;

            /// <summary>
            /// Converts a parameter string to animation data.
            /// </summary>
            /// <param name="aParams">Frameduration followed by id sequence. For example: 0.75,0,18,34,68,36</param>
            public IdAnimationDef(string aParams)
            {
                string[] animParams = aParams.Split(',');
                
                // The first entry is the duration and the rest are offsets. "0.75,0,18,34" gives
                // duration 0.75 and Anim {0,18,34}.
                FrameDuration = float.Parse(animParams[0], System.Globalization.CultureInfo.InvariantCulture); 
                
                // At least one offset must follow the duration. An empty Anim would make Update
                // take a modulo by zero.
                Anim = new int[animParams.Length - 1];
                for (int i = 0; i < Anim.Length; i++)
                {
                    Anim[i] = Int32.Parse(animParams[i + 1]);
                }
            }

            public bool IsEquals(IdAnimationDef aOther)
            {
                // Exact float comparison. "0.75" and "0.750" parse to the same value and therefore
                // match.
                if (FrameDuration != aOther.FrameDuration)
                {
                    return false;
                }
                if (Anim.Length != aOther.Anim.Length)
                {
                    return false;
                }
                for (int i = 0; i < Anim.Length; i++)
                {
                    if (Anim[i] != aOther.Anim[i])
                    {
                        return false;
                    }
                }
                return true;
            }

            public void Dispose()
            {
                Ids.Clear();
                Ids = null;
                Anim = null;
            }
        }

        private List<IdAnimationDef> mIdAnimations = new List<IdAnimationDef>();

        
        public ComplexAnimatedTilesControl(TileMap aTileMap)
        {
            mIdOffsets = new int[aTileMap.Tiles.Count()];
            for (int i = 1; i < aTileMap.Tiles.Count(); i++)
            {
                TileData tile = aTileMap.Tiles[i];
                if (tile.Properties.ContainsKey("animated"))
                {
                    //////////////////////////////////////////////////////////
                    //////////// PROCESS ANIM DATA AND REUSE IT //////////////
                    //////////////////////////////////////////////////////////
                    IdAnimationDef animDef = new IdAnimationDef(tile.Properties["animated"]);
                    bool found = false;
                    // Linear search. The first equal definition takes the id, and the new one is
                    // discarded.
                    foreach (IdAnimationDef ad in mIdAnimations)
                    {
                        if (ad.IsEquals(animDef))
                        {
                            ad.Ids.Add(i);
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        animDef.Dispose();
                        animDef = null;
                    }
                    else
                    {
                        animDef.Ids.Add(i);
                        mIdAnimations.Add(animDef);
                    }
                }
            }
        }

        public void Update(float aDelta)
        {
            mTime += aDelta;
            foreach (IdAnimationDef animDef in mIdAnimations)
            {
                // With mTime 2.0 and duration 0.75: 2.67 % 3 = 2.67, truncated to index 2, so the
                // offset is 34.
                int index = (int)((mTime / animDef.FrameDuration) % animDef.Anim.Length);
                int offset = animDef.Anim[index];
                foreach (int id in animDef.Ids)
                {
                    mIdOffsets[id] = offset;
                }
            }
        }

        public void Reset()
        {
            mTime = 0;
            for (int i = 0; i < mIdOffsets.Length; i++)
            {
                mIdOffsets[i] = 0;
            }
        }

        public int[] IdOffsets
        {
            get
            {
                return mIdOffsets;
            }
        }
    }
}
