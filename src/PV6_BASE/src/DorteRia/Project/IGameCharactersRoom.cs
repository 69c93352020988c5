using IxnoNix.Core;
using IxnoNix.PlatformGame;

namespace DorteRia
{
    /// <summary>
    /// The room the characters live in: it checks their moves and answers their questions.
    /// </summary>
    public interface IGameCharactersRoom
    {
        PhysicCollisionResult<object> SupposeMove(GameCharacter aObj, Vector3D aFrom, Vector3D aTo);

        bool RequestAnswer(GameCharacter aSender, object aQuestion);
    }
}
