/*
 * Gives an enemy one audio source and per-category clip lists, and plays a random clip from the
 * list matching a SoundType. Awake creates the source, either a copy of the assigned custom source
 * or a default one, and attaches it at the object's origin; the play methods rely on it. One-shot
 * playback lets clips overlap, while PlayLooped takes over the source's clip and loops it until
 * Stop.
 */
using System.Linq;
using UnityEngine;
using pellavel.unity;

using Random = pellavel.math.Random;

namespace rpg.gameobject
{
    public class EnemySounds : MonoBehaviour
    {
        public enum SoundType
        {
            None,
            Idle,
            RangeAttack,
            Melee,
            BattleCry,
            Damage,
            Death,
            WinCry,
            Cast,
            Activation,
            Melee2,
            RangeAttack2
        }

        public AudioSource _CustomAudioSource;
        public AudioClip[] _Activation;
        public AudioClip[] _Idle;
        public AudioClip[] _BattleCry;
        public AudioClip[] _WinCry;
        public AudioClip[] _Cast;
        public AudioClip[] _RangeAttack;
        public AudioClip[] _RangeAttack2;
        public AudioClip[] _Melee;
        public AudioClip[] _Melee2;
        public AudioClip[] _Damage;
        public AudioClip[] _Death;
        private AudioSource m_audio;

        public AudioSource audioSource => m_audio;

        private void Awake()
        {
            // Instantiating gives this enemy its own copy, so changes made to it at runtime do not
            // touch the assigned source.
            m_audio = _CustomAudioSource ? Instantiate(_CustomAudioSource) : Sound.CreateDefaulAudioSource();
            m_audio.transform.SetParent(transform);
            m_audio.transform.localPosition = Vector3.zero;
        }

        public AudioClip GetSound(SoundType soundType)
        {
            AudioClip[] sounds;
            switch (soundType)
            {
                case SoundType.Activation: sounds = _Activation; break;
                case SoundType.Idle: sounds = _Idle; break;
                case SoundType.RangeAttack: sounds = _RangeAttack; break;
                case SoundType.RangeAttack2: sounds = _RangeAttack2; break;
                case SoundType.Melee: sounds = _Melee; break;
                case SoundType.Melee2: sounds = _Melee2; break;
                case SoundType.BattleCry: sounds = _BattleCry; break;
                case SoundType.WinCry: sounds = _WinCry; break;
                case SoundType.Cast: sounds = _Cast; break;
                case SoundType.Damage: sounds = _Damage; break;
                case SoundType.Death: sounds = _Death; break;
                // None and any undefined value produce no clip.
                default:
                    return null;
            }

            // Null entries left in the inspector arrays are dropped, so an array holding only
            // nulls yields null just like an empty one.
            sounds = sounds.Where(c => c != null).ToArray();
            if (sounds.Length == 0)
                return null;

            // Picks one of the remaining clips at random.
            return sounds[Random.Default.Next(sounds.Length)];
        }

        public bool Play(SoundType soundType)
        {
            if (!m_audio)
                return false;

            AudioClip clip = GetSound(soundType);
            return Play(clip);
        }

        public bool Play(AudioClip clip)
        {
            // Returns false without playing when the clip is missing, which also covers a category
            // with no usable clips.
            if (!clip)
                return false;

            m_audio.PlayOneShot(clip);
            return true;
        }

        public bool PlayLooped(SoundType soundType)
        {
            if (!m_audio)
                return false;

            AudioClip clip = GetSound(soundType);
            if (!clip)
                return false;

            // Replaces whatever clip the source held and sets it to loop, so the sound repeats
            // until Stop or another PlayLooped.
            m_audio.clip = clip;
            m_audio.loop = true;
            m_audio.Play();
            return true;
        }

        public void Stop()
        {
            if (m_audio)
            {
                m_audio.Stop();
            }
        }
    }
}
