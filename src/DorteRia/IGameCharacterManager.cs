/*
 * Contract for adding a character from initialization parameters, which returns its id, removing
 * it by id, looking it up, and listing all characters or one team's, each optionally filtered by a
 * predicate.
 */
using System;
using System.Collections.Generic;

namespace DorteRia
{
    public interface IGameCharacterManager
    {
        uint AddGameCharacter(GameCharacter.InitializationParameters aParams);

        void RemoveGameCharacter(uint aId);

        void TryRemoveGameCharacter(uint aId);

        IGameCharacter GetGameCharacterById(uint aId);

        IEnumerable<IGameCharacter> GetGameCharacters(Func<IGameCharacter, bool> aValidationFunc = null);

        IEnumerable<IGameCharacter> GetGameCharactersByTeam(string aTeam, Func<IGameCharacter, bool> aValidationFunc = null);
    }
}
