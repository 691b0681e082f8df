/*
 * Keeps one sound player for the game, created on first use, with a looping source for music and a
 * second source for one-shot effects. OnDestroy clears the static reference when the manager is
 * destroyed, so the next access builds a new one. Every play method ignores null clips.
 */
using UnityEngine;

namespace Common.Audio
{
    public class AudioManager : MonoBehaviour
    {
        private const float RANDOM_PITCH = 0.1f;

        private static AudioManager _instance;

        /// <summary>
        /// Creates the manager lazily on first access, which also runs Awake and adds its sources.
        /// </summary>
        public static AudioManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("AudioManager").AddComponent<AudioManager>();
                }

                return _instance;
            }
        }

        private AudioSource _musicSource;
        private AudioSource _sfxSource;

        private void Awake()
        {
            _musicSource = gameObject.AddComponent<AudioSource>();
            _musicSource.loop = true;
            _sfxSource = gameObject.AddComponent<AudioSource>();
        }

        private void OnDestroy()
        {
            _instance = null;
        }

        public void PlayMusic(AudioClip clip)
        {
            if (clip != null)
            {
                _musicSource.clip = clip;
                _musicSource.Play();
            }
        }

        public void PlaySFX(AudioClip clip, bool randomPitch = false)
        {
            if (clip != null)
            {
                // The pitch is set on every call. A random pitch lies between 0.9 and 1.1; without
                // one the pitch goes back to 1, so an earlier random pitch does not carry over to
                // this clip.
                _sfxSource.pitch = randomPitch ? Random.Range(1.0f - RANDOM_PITCH, 1.0f + RANDOM_PITCH) : 1.0f;
                _sfxSource.PlayOneShot(clip);
            }
        }

        /// <summary>
        /// Plays one of the clips at random; an empty array plays nothing.
        /// </summary>
        public void PlaySFX(AudioClip[] clips)
        {
            if (clips != null && clips.Length > 0)
            {
                PlaySFX(clips[Random.Range(0, clips.Length)]);
            }
        }
    }
}
