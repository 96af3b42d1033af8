/*
 * Central audio access. Init must run first: it takes the Sound and Music groups from the mixer
 * and creates a persistent listener, a template 3D AudioSource and a shared 2D source. Positional
 * sounds are AutoSound clones picked by range, and 2D sounds play one-shot on the shared source.
 * The volume properties map a linear 0–1 value to and from mixer decibels.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace rpg
{
    public static class Sound
    {
        static AudioListener m_listener;
        static AudioMixer m_mixer;
        static AudioSource m_defaulAudioSource;
        static AudioSource m_2DSoundSource;

        public static AudioMixerGroup soundsGroup { get; private set; }
        public static AudioMixerGroup musicGroup { get; private set; }

        public static float soundVolume { get { return GetVolume("sound_volume"); } set { SetVolume("sound_volume", value); } }
        public static float musicVolume { get { return GetVolume("music_volume"); } set { SetVolume("music_volume", value); } }

        public static void Init(AudioMixer mixer)
        {
            m_mixer = mixer;
            // Takes the first match; if the mixer has no such group, the empty array makes
            // indexing throw.
            soundsGroup = mixer.FindMatchingGroups("Master/Sound")[0];
            musicGroup = mixer.FindMatchingGroups("Master/Music")[0];

            AutoEffect.audioMixerGroup = soundsGroup;

            GameObject go = new GameObject("@sound_listener");
            GameObject.DontDestroyOnLoad(go);
            m_listener = go.AddComponent<AudioListener>();

            // Clones the default AutoSound prefab, keeps its AudioSource as a template and
            // destroys only the AutoSound component, so CreateDefaulAudioSource copies a bare
            // AudioSource.
            var audioSource = GameObject.Instantiate<AutoSound>(GlobalParams.game.default3DAudioSource);
            m_defaulAudioSource = audioSource.GetComponent<AudioSource>();
            m_defaulAudioSource.gameObject.name = "@Sound.Default3DAudioSource";
            m_defaulAudioSource.playOnAwake = false;
            GameObject.DontDestroyOnLoad(m_defaulAudioSource.gameObject);
            GameObject.Destroy(audioSource);

            GameObject source2D= new GameObject("@Sound.2D");
            m_2DSoundSource = source2D.AddComponent<AudioSource>();
            m_2DSoundSource.playOnAwake = false;
            m_2DSoundSource.outputAudioMixerGroup = soundsGroup;
            GameObject.DontDestroyOnLoad(m_2DSoundSource.gameObject);
        }

        public static void SetListenerPos(Vector3 pos, Quaternion rot)
        {
            m_listener.transform.position = pos;
            m_listener.transform.rotation = rot;
        }

        public static void PlaySoundAtPoint(AudioClip clip, Vector3 position, Sound3DRange range)
        {
            PlaySoundAtPoint(clip, position, 0, false, range);
        }

        public static void PlaySoundAtPoint(AudioClip clip, Vector3 position, bool loop)
        {
            PlaySoundAtPoint(clip, position, 0, loop, Sound3DRange.Default);
        }

        public static AutoSound PlaySoundAtPoint(AudioClip clip, Vector3 position, float delay = 0, bool loop = false, Sound3DRange range = Sound3DRange.Default)
        {
            if (!clip) {
                return null;
            }

            // Clones the range-specific prefab and starts it at full volume (1) on the sound
            // group.
            var res = GameObject.Instantiate<AutoSound>(GetAudioSource(range));
            res.Init(clip, position, delay, 1, loop, soundsGroup);
            return res;
        }

        public static AudioSource CreateDefaulAudioSource()
        {
            return GameObject.Instantiate<AudioSource>(m_defaulAudioSource);
        }

        public static void Play2DSound(AudioClip clip)
        {
            if (clip) {
                // PlayOneShot lets several 2D clips overlap on the one shared source.
                m_2DSoundSource.PlayOneShot(clip);
            }
        }

        static float GetVolume(string paramName)
        {
            float volume;
            m_mixer.GetFloat(paramName, out volume);

            return FromDb(volume);
        }

        static void SetVolume(string paramName, float volume)
        {
            m_mixer.SetFloat(paramName, ToDb(volume));
        }

        static float ToDb(float volume)
        {
            // Volume 0 maps to log10(0.1)·80 = −80 dB, 1 maps to 0 dB, and 0.5 maps to
            // log10(0.55)·80 ≈ −20.8 dB.
            return Mathf.Log10(volume * 0.9f + 0.1f) * 80;
        }

        static float FromDb(float volume)
        {
            // Inverts ToDb, so −80 dB gives (0.1 − 0.1)/0.9 = 0 and 0 dB gives 1.
            return (Mathf.Pow(10, volume / 80) - 0.1f) / 0.9f;
        }

        static AutoSound GetAudioSource(Sound3DRange range)
        {
            // Near and Far pick their own prefabs, and any other value falls back to the default
            // prefab.
            switch (range) {
                case Sound3DRange.Near:
                    return GlobalParams.game.near3DAudioSource;
                case Sound3DRange.Far:
                    return GlobalParams.game.far3DAudioSource;
                default:
                    return GlobalParams.game.default3DAudioSource;
            }
        }
    }
}
