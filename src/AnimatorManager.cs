/*
 * Declares an interface that exposes a character's animation data type, plus enums for those data
 * types and the character animation states.
 */
using UnityEngine;

public interface ICharacterAnimation {
    CharacterAnimationDataType type { get; }
}

[System.Serializable]
public enum CharacterAnimationDataType {
    Player      = 0,
    Teammate    = 1,
    Jobber      = 2,
    Boss        = 3
}

[System.Serializable]
public enum CharacterAnimationState {
    Idle        = 0,
    Attacking   = 1,
    Hit         = 2,
    Special     = 3,
    Defeated    = 4,
    Celebrating = 5
}
