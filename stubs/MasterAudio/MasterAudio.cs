// Stand-in for DarkTonic's MasterAudio (the plug-in is not available here): the static calls the game makes; no sound is played.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        /// <summary>
        /// This only keeps the value, whereas MasterAudio's setter also mutes or unmutes the mixer.
        /// </summary>
        public static bool MixerMuted { get; set; }

        public static void PlaySound(string sType)
        {
        }

        public static void PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f)
        {
        }

        public static void PlaySound3DAndForget(string sType, Transform sourceTrans, bool attachToSource, float volumePercentage, float? pitch, float delaySoundTime, string variationName)
        {
        }

        public static void StopAllOfSound(string sType)
        {
        }

        public static void FadeOutAllOfSound(string sType, float fadeTime)
        {
        }

        public static void SetGroupVolume(string sType, float volumeLevel)
        {
        }

        public static void PauseBus(string busName)
        {
        }

        public static void UnpauseBus(string busName)
        {
        }

        public static void StopBus(string busName)
        {
        }

        public static void ChangeBusPitch(string busName, float pitch)
        {
        }

        public static void StopMixer()
        {
        }

        public static void MuteAllPlaylists()
        {
        }

        public static void UnmuteAllPlaylists()
        {
        }

        public static void FadeAllPlaylistsToVolume(float targetVolume, float fadeTime)
        {
        }

        public static void FadePlaylistToVolume(float targetVolume, float fadeTime)
        {
        }

        public static void ChangePlaylistByName(string playlistName, bool restartPlaylist)
        {
        }

        public static void StartPlaylist(string playlistName)
        {
        }
    }
}
