/*
 * Contract for objects that give a handler a collider and receive collision events from it.
 */
namespace IxnoNix.Framework.Utils.Physic
{
    public interface ICollisionable
    {
        Collider GetCollider(CollisionsHandler aHandler);
        void OnCollideEvent(CollisionsHandler aHandler, ICollisionable aOther, int aOtherCategory);
    }
}
