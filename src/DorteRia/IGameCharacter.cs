/*
 * Declares what a character exposes to the manager: its id and team, its position (only X can be
 * set directly), its depth sizes, its push area and its interaction state with request and access
 * rules. It also exposes its active and passive colliders and its emitters. Lifecycle calls cover
 * initialisation with an id and the manager, a per-frame update and killing the character. Hooks
 * receive collision events against another character and news of another character's death.
 */
using IxnoNix.Core;
using IxnoNix.Framework.Utils.Effects;
using IxnoNix.Framework.Utils.Physic;

namespace DorteRia
{
    /// <summary>
    /// What the GameCharacterManager needs from the characters it holds.
    /// </summary>
    public interface IGameCharacter
    {
        uint Id { get; }

        string Team { get; }

        float X { get; set; }

        float Y { get; }

        float Z { get; }

        int DepthMidSize { get; }

        int DepthMidExtraSize { get; }

        bool PushMode { get; }

        Rectangle PushRect { get; }

        bool IsAbleToInteract { get; }

        IInteractionRequest InteractionRequest { get; }

        GameCharacter.INTERACTION_ACCESS InteractionAccess { get; }

        string SpecificTeamAccess { get; }

        Collider ActiveCollider { get; }

        Collider PassiveCollider { get; }

        int EmitterCount { get; }

        void Initialize(uint aId, GameCharacterManager aManager);

        void Update(float aDelta);

        void Kill();

        void NotifyGameCharacterDead(uint aId);

        bool IsVulnerableTo(uint aId);

        void MoveToRelativeWithoutDirection(float aX, float aY, float aZ);

        void GenerateActiveCollisionEvents(IGameCharacter aOther, bool aTie, Rectangle aArea);

        void GeneratePassiveCollisionEvents(IGameCharacter aOther, IInteractionRequest aRequest, bool aTie, Rectangle aArea);

        TinyEmitter GetEmitter(int aIndex);
    }
}
