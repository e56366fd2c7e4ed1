/*
 * Defines audio types: a sound category paired with a Unity AudioSource, the sound categories
 * themselves, and the rules for whether a new sound may interrupt one already playing.
 */
using UnityEngine;

namespace Audio
{
    public struct AudioSourceType
    {
        public SoundType soundType;
        public AudioSource audioSource;
    }

    public enum SoundInterruptionType
    {
        DontInterrupt,
        InterruptOnlySameType,
        InterruptAny
    }

    public enum SoundType
    {
        /// <summary>
        /// None is zero, so it is the default SoundType value.
        /// </summary>
        None,
        Coin,
        Energy,
        Key,
        Airbomb,
        ShieldEnabled,
        ShieldDisabled,
        HomingBombActivated,
        HeartBeat,
        Boost
    }
}
