using System;
using System.Collections.Generic;

using IxnoNix.Core;
using IxnoNix.Framework.Utils.Gameplay;

namespace DorteRia
{
    public partial class GameCharacter
    {
        #region Members
        private IInteractionRequest mInteractionRequest;
        private int mInteractionSerial;
        private INTERACTION_ACCESS mInteractionAccess = INTERACTION_ACCESS.OTHER_TEAMS;
        private Dictionary<uint, int> mIgnoredCharacters = new Dictionary<uint, int>();

        private Dictionary<string, uint> mBindings = new Dictionary<string, uint>();
        private uint mLinkedToId;
        #endregion

        #region Interaction Request
        /// <summary>What the character sends to those its active collider touches; it ends with the state.</summary>
        public IInteractionRequest InteractionRequest
        {
            get { return mInteractionRequest; }
        }

        /// <summary>Renews the request: the characters that ignored this one since its last request may be reached again.</summary>
        public void RefreshInteractionRequest()
        {
            // Bumping the serial makes every stored ignore of this character mismatch in
            // IsVulnerableTo.
            mInteractionSerial++;
        }

        /// <summary>Sets and renews the request.</summary>
        public void RefreshInteractionRequest(object aRequest)
        {
            ChangeInteractionRequest(aRequest);
            mInteractionSerial++;
        }

        /// <summary>Sets the request; the characters that ignore this one keep ignoring it.</summary>
        public void ChangeInteractionRequest(object aRequest)
        {
            // Null is allowed and clears the request. Any other type throws before the field
            // changes, so the old request stays.
            if (aRequest != null && !(aRequest is IInteractionRequest))
            {
                throw new ArgumentException("An interaction request must be an IInteractionRequest, not a " + aRequest.GetType().Name + ".");
            }
            mInteractionRequest = (IInteractionRequest)aRequest;
        }

        public INTERACTION_ACCESS InteractionAccess
        {
            get { return mInteractionAccess; }
            set { mInteractionAccess = value; }
        }

        /// <summary>The team reached with INTERACTION_ACCESS.SPECIFIC_TEAM.</summary>
        public string SpecificTeamAccess { get; set; }

        public bool IsAbleToInteract
        {
            // Dead or held characters neither send nor receive interactions.
            get { return !mDead && !IsLinkedToOther; }
        }

        /// <summary>
        /// Whether the character can be reached by the other one: not while it ignores the other's current request.
        /// </summary>
        public bool IsVulnerableTo(uint aId)
        {
            int lSerial;
            if (!mIgnoredCharacters.TryGetValue(aId, out lSerial))
            {
                return true;
            }
            GameCharacter lOther = GetCharacterById(aId);
            // An entry only holds while the other's serial still equals the one stored. Entries
            // are never removed; a renewed request makes them stop matching, and a character that
            // no longer exists never blocks.
            return lOther == null || lOther.mInteractionSerial != lSerial;
        }

        /// <summary>Ignores the other character's request until it is renewed (or a new state of the other starts).</summary>
        public void IgnoreGameCharacterInteractions(uint aId)
        {
            GameCharacter lOther = GetCharacterById(aId);
            // With the other missing, 0 is stored, but IsVulnerableTo answers true anyway while
            // the other stays missing.
            mIgnoredCharacters[aId] = lOther == null ? 0 : lOther.mInteractionSerial;
        }

        public void GenerateActiveCollisionEvents(IGameCharacter aOther, bool aTie, Rectangle aArea)
        {
            if (mDescriptor.ActiveReaction != null)
            {
                mDescriptor.ActiveReaction(this, aOther, aTie, aArea);
            }
        }

        public void GeneratePassiveCollisionEvents(IGameCharacter aOther, IInteractionRequest aRequest, bool aTie, Rectangle aArea)
        {
            if (mDescriptor.PassiveReaction != null)
            {
                mDescriptor.PassiveReaction(this, aOther, aRequest, aTie, aArea);
            }
        }
        #endregion

        #region Binding
        /// <summary>
        /// Holds another character in a slot ("Enemy" for a grab, "Weapon" for a carried weapon): it becomes
        /// linked to this one, neither moving by itself nor interacting until released.
        /// </summary>
        public void BindCharacter(int aId, string aSlot)
        {
            // A negative aId wraps to a large uint.
            GameCharacter lOther = GetCharacterById((uint)aId);
            if (lOther == null)
            {
                return;
            }
            GameCharacter lPrevious = GetBindingCharacter(aSlot);
            // The character previously in the slot is unlinked but not moved or given a state.
            // Binding the same character again keeps its link.
            if (lPrevious != null && lPrevious != lOther)
            {
                lPrevious.mLinkedToId = 0;
            }
            mBindings[aSlot] = lOther.Id;
            // A link of 0 means free, so a binder whose id is 0 leaves the other one unheld.
            lOther.mLinkedToId = mId;
        }

        public GameCharacter GetBindingCharacter(string aSlot)
        {
            uint lId;
            if (!mBindings.TryGetValue(aSlot, out lId))
            {
                return null;
            }
            GameCharacter lBound = GetCharacterById(lId);
            // A dead bound character reads as absent, though its slot entry stays until released.
            if (lBound == null || lBound.IsDead)
            {
                return null;
            }
            return lBound;
        }

        public bool HasBindingCharacter(string aSlot)
        {
            return GetBindingCharacter(aSlot) != null;
        }

        /// <summary>Whether another character holds this one.</summary>
        public bool IsLinkedToOther
        {
            get { return mLinkedToId != 0; }
        }

        /// <summary>
        /// Lets the held character go at aOffset from this one (X forward), facing aDirection (relative to this
        /// one's facing unless aAbsoluteDirection), in the state of key aState, then applies aActions to it.
        /// </summary>
        public void ReleaseCharacter(string aSlot, string aState, Vector3D aOffset, int aDirection, bool aAbsoluteDirection, params IAction<GameCharacter>[] aActions)
        {
            GameCharacter lBound = GetBindingCharacter(aSlot);
            // The slot is cleared even when its character is gone or dead, so a stale entry
            // doesn't linger.
            mBindings.Remove(aSlot);
            if (lBound == null)
            {
                return;
            }
            // Unlinked first: from here it interacts, turns and runs its physics again.
            lBound.mLinkedToId = 0;
            // Placed on the binder and then moved through the room, so the offset can't push it
            // into a wall.
            lBound.Position = mPosition;
            // The offset is flipped here by the binder's facing. Binder facing left, aOffset.X 20
            // puts it 20 pixels to the left.
            lBound.MoveToRelativeWithoutDirection(aOffset.X * DirectionValue, aOffset.Y, aOffset.Z);
            // Relative direction: aDirection 1 with the binder facing left makes it face left.
            lBound.SetDirectionByValue(aAbsoluteDirection ? aDirection : aDirection * DirectionValue);
            lBound.ForceRequestStateWithActions(aState, aActions);
        }

        public void WithBindingCharacterAction(string aSlot, IAction<GameCharacter> aAction)
        {
            GameCharacter lBound = GetBindingCharacter(aSlot);
            if (lBound != null)
            {
                aAction.Apply(lBound);
            }
        }

        public bool WithBindingCharacterCondition(string aSlot, ICondition<GameCharacter> aCondition)
        {
            GameCharacter lBound = GetBindingCharacter(aSlot);
            return lBound != null && aCondition.IsTrue(lBound);
        }
        #endregion
    }
}
