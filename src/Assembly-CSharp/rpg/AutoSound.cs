/*
 * Plays a clip at a world position through the object's AudioSource, either at once or after a
 * delay, and then removes the object. A one-shot sound goes when the delay plus the clip length
 * has passed; a looped one goes only through Fade, which Update carries out frame by frame.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace rpg
{
    // A sound played once at a point (or looped), that removes its object when it ends or has faded out.
    [RequireComponent(typeof(AudioSource))]
    public class AutoSound : MonoBehaviour
    {
        AudioSource m_audioSource;
        float m_fadeDuration;
        float m_fadeTime;
        float m_fadeVolume;
        bool m_fading;

        public void Init(AudioClip clip, Vector3 position, float delay, float volume, bool loop, AudioMixerGroup mixerGroup)
        {
            transform.position = position;

            m_audioSource = GetComponent<AudioSource>();
            m_audioSource.clip = clip;
            m_audioSource.volume = volume;
            m_audioSource.loop = loop;
            m_audioSource.outputAudioMixerGroup = mixerGroup;

            if (delay > 0)
                Invoke("Play", delay);
            else
                Play();

            // A looped sound has no end of its own and stays until Fade is called.
            if (!loop)
                Destroy(gameObject, delay + clip.length);
        }

        public void Fade(float duration)
        {
            if (m_fading)
                return;

            // Without a positive duration, or before Init has found the AudioSource, the object is
            // removed at once.
            if (duration <= 0 || !m_audioSource)
            {
                Destroy(gameObject);
                return;
            }

            m_fading = true;
            m_fadeDuration = duration;
            m_fadeTime = 0;
            m_fadeVolume = m_audioSource.volume;
        }

        void Play()
        {
            m_audioSource.Play();
        }

        void Update()
        {
            if (!m_fading)
                return;

            m_fadeTime += Time.deltaTime;
            if (m_fadeTime >= m_fadeDuration)
            {
                m_fading = false;
                Destroy(gameObject);
                return;
            }

            // The volume falls linearly from its level at the Fade call: with a 2 second fade from
            // 0.8, after 0.5 seconds it is 0.8 * 0.75 = 0.6.
            m_audioSource.volume = m_fadeVolume * (1 - m_fadeTime / m_fadeDuration);
        }
    }
}
