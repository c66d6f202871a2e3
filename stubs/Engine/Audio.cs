// Stand-in for the game engine's audio (not the engine itself): nothing is heard; what is played is
// kept so that it can be read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>
        /// A silent clip of the given length in samples.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public sealed class AudioListener : Behaviour
    {
    }

    public sealed class AudioSource : Behaviour
    {
        private bool isStarted;
        private float startedAt;

        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;

        /// <summary>
        /// Every Play and PlayOneShot in order, with the volume it was given.
        /// </summary>
        public List<(AudioClip clip, float volume)> Played { get; } = new List<(AudioClip, float)>();

        /// <summary>
        /// True from Play until Stop, or until a clip that does not loop has run its length.
        /// </summary>
        public bool isPlaying => isStarted && clip != null && (loop || Time.unscaledTime - startedAt < clip.length);

        public void Play()
        {
            isStarted = true;
            startedAt = Time.unscaledTime;
            Played.Add((clip, volume));
        }

        public void Stop() => isStarted = false;

        public void PlayOneShot(AudioClip oneShotClip, float volumeScale) => Played.Add((oneShotClip, volumeScale));
    }
}
