using IxnoNix.Core;
using IxnoNix.Framework.Utils;

namespace DorteRia
{
    /// <summary>
    /// A piece a character carries and updates every frame (input sequencers, drawable extras).
    /// </summary>
    public interface IGameCharacterComponent
    {
        /// <summary>Scale applied to the time the component receives.</summary>
        float TimeScale { get; set; }

        /// <summary>
        /// Every member except TimeScale and Dispose takes the owning character as an argument.
        /// </summary>
        void Update(float aDelta, GameCharacter aOwner);

        bool IsTrue(object aQuestion, GameCharacter aOwner);

        void DoSomething(string aCommand, GameCharacter aOwner);

        /// <summary>Called when the component was added as a drawable one, before the character's sprite.</summary>
        void Draw(Painter aPainter, Coord2D aPosition, GameCharacter aOwner);

        void Dispose();
    }
}
