/*
 * Plays sound effects that are loaded by key from the Audio folder under Resources, through a
 * single AudioSource that Init adds to the singleton's object. Playback happens only while both
 * the player's audio option and the SFX flag are on; the music flag is stored but not consulted
 * here.
 */
using Core.Utils;
using UnityEngine;

namespace Core.Audio
{
    public enum AudioCategory
    {
        SFX_UI
    }

    /// <summary>
    /// Plays the game's sound effects by key, only while audio and SFX are on.
    /// </summary>
    public class AudioManager : MonoSingleton<AudioManager>
    {
        public enum AudioChannel
        {
            SFX
        }

        private AudioSource m_source;

        /// <summary>
        /// The player's sound option.
        /// </summary>
        public bool AudioEnabled { get; set; } = true;
        public bool SFXEnabled { get; private set; } = true;
        public bool MusicEnabled { get; private set; } = true;

        protected override void Init()
        {
            // One source is shared by every one-shot, so overlapping effects play through it
            // together.
            m_source = gameObject.AddComponent<AudioSource>();
        }

        public void SetMusicEnable(bool enable)
        {
            MusicEnabled = enable;
        }

        public void SetSFXEnable(bool enable)
        {
            SFXEnabled = enable;
        }

        public void PlayOneShot(string key)
        {
            PlayOneShot(key, (int) AudioChannel.SFX, 1);
        }

        public void PlayOneShot(string key, AudioCategory category)
        {
            // The category is not read; this plays like the key-only overload, on the SFX channel
            // at full volume.
            PlayOneShot(key, (int) AudioChannel.SFX, 1);
        }

        public void PlayOneShot(string key, int channel, float volume)
        {
            if (AudioEnabled && SFXEnabled)
            {
                // The clip is loaded on every call; key "click" loads "Audio/click".
                m_source.PlayOneShot(Resources.Load<AudioClip>("Audio/" + key), volume);
            }
        }
    }
}
