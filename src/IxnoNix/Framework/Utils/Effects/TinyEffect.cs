/*
 * Holds a set of emitter descriptions and, when played, builds one TinyEmitter per description at
 * a given position, depth and direction, adding each to a list the caller supplies.
 */
using System.Collections.Generic;
using IxnoNix.Core;
using IxnoNix.Framework.Utils.Physic;

namespace IxnoNix.Framework.Utils.Effects
{
    public class TinyEffect
    {
        TinyEmitter.Desc[] mEmitters;
        public TinyEmitter.Desc[] Emitters
        {
            get { return mEmitters; }
            set { mEmitters = value; }
        }

        public TinyEffect(string aSound, params TinyEmitter.Desc[] aEmitters)
        {}

        public void Play(Vector3D aPosition, int aDepth, int aDirection, ISolidableAtPoint aPhysicRoom, List<TinyEmitter> aListToAdd)
        {
            for (int i = 0; i < mEmitters.Length; i++)
            {
                TinyEmitter.Desc desc = mEmitters[i];
                // Facing is set before each emitter is built, so every emitter from one Play call
                // gets aDirection.
                desc.Facing = aDirection;
                // Emitters go into the caller's list and are not kept here.
                aListToAdd.Add(new TinyEmitter(desc, aPosition, aDepth, aPhysicRoom, null));
            }
        }
    }
}
