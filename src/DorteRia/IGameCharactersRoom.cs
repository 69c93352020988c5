using IxnoNix.PlatformGame;

namespace DorteRia
{
    /// <summary>
    /// The room the characters live in: it checks their moves and answers their questions.
    /// </summary>
    public interface IGameCharactersRoom : IPhysicRoom<GameCharacter, object>, IInteractiveRoom<GameCharacter>
    {
    }
}
