/*
 * Plays an inspector-set clip as a 3D sound at this object's position through
 * Sound.PlaySoundAtPoint, optionally on Start and looping, and parents the returned sound under
 * this object so it follows it. Fade acts only on the sound most recently started here. Play2D
 * plays the clip without position and keeps no handle to it.
 */
using UnityEngine;
using pellavel;
using rpg;

public class QHAudioSource : MonoBehaviour
{
    [SerializeField]
    AudioClip _Clip = default(AudioClip);
    [SerializeField]
    Sound3DRange _SoundRange = default(Sound3DRange);
    [SerializeField]
    bool _PlayOnAwake = default(bool);
    [SerializeField]
    bool _Loop = default(bool);

    AutoSound m_sound;

    void Start()
    {
        if (_PlayOnAwake)
        {
            Play();
        }
    }

    public void Play()
    {
        PlayDelayed(0);
    }

    public void PlayDelayed(float delay)
    {       
        // Each call replaces m_sound, so an earlier sound can no longer be faded from this
        // component.
        m_sound = Sound.PlaySoundAtPoint(_Clip, transform.position, delay, _Loop, _SoundRange);
        if (m_sound)
        {
            // true keeps the sound's world position while parenting it.
            m_sound.transform.SetParent(transform, true);            
        }
    }

    public void Fade(float duration)
    {
        if (m_sound)
        {
            m_sound.Fade(duration);
        }
    }

    public void Play2D()
    {
        Sound.Play2DSound(_Clip);
    }    
}
