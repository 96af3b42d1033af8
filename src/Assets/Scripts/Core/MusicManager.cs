/*
 * Plays background music as crossfades: each new clip takes a pooled or new AudioSource holder and
 * fades in, and every song already playing is told to fade out. Update must be called every frame
 * with the elapsed time. It advances fades and fires the shared at-end callback for non-looped
 * clips. When a song stops or fades to zero, Update resets its holder and returns it to the pool.
 * Init should run before the first source is created, because the mixer group is set only at
 * creation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using pellavel;
using unity = pellavel.unity;

namespace rpg
{
  //
  // MusicManager plays background music on the default audio source
  //
  public static class MusicManager
  {


    //
    // Music describes a song
    //
    class Music
    {
      /// <summary>
      /// None means idle in the pool; FadeIn and FadeOut move volume between 0 and 1 over
      /// fadeDuration seconds, with fadeTime as the elapsed part.
      /// </summary>
      public enum State
      {
        None,
        FadeIn,
        Playing,
        FadeOut
      }


      public AudioSource audioSource;
      public State state;
      public float fadeTime;
      public float fadeDuration;

      /// <summary>
      /// Set once the at-end callback fires for this song so it fires only once; cleared when the
      /// holder returns to the pool.
      /// </summary>
      public bool atEndCalled;
    }


    //
    // currently playing music
    //
    static List<Music> m_playingMusics = new List<Music>(4);

    // music pool
    static Queue<Music> m_musicPool = new Queue<Music>(4);

    // audio group given by AudioManager that music is part of
    static AudioMixerGroup m_audioGroup;


    //
    // Initialize gets called by AudioManager
    //
    public static void Init(AudioMixerGroup audioGroup)
    {
      m_audioGroup = audioGroup;
    }


    /// <summary>
    /// One callback and lead time shared by all songs: with a 120-second clip and time 5, it fires
    /// once playback passes 115 seconds.
    /// </summary>
    static Action m_atEnd;
    static float m_atEndTime;

    public static void SetAtEndCallback(Action callback, float time)
    {
      m_atEnd = callback;
      m_atEndTime = time;
    }

    public static void PlayMusic(string clipPath, float fadeIn, float fadeOut, bool looped = false)
    {
      if (string.IsNullOrEmpty(clipPath))
        return;
      PlayMusic(unity.ResourceHelper.Load<AudioClip>(clipPath), fadeIn, fadeOut, looped);
    }

    //
    // PlayMusic plays an audio clip
    // fade-in and fade-out durations are given
    //
    public static void PlayMusic(AudioClip clip, float fadeIn, float fadeOut, bool looped = false)
    {
      if (!clip)
        return;

      // get free or create new Music
      Music music = GetCreateMusic();

      music.audioSource.clip = clip;
      music.audioSource.loop = looped;

      // The new song fades in before joining the list, so the fade-out pass below only reaches
      // older songs.
      FadeIn(music, fadeIn);

      // tell all existing songs to fade out
      m_playingMusics.ForEach(m => FadeOut(m, fadeOut));

      // put new music into playing list
      m_playingMusics.Add(music);
    }

    public static void FadeOutPlayingMusic(float fadeOut)
    {
      m_playingMusics.ForEach(m => FadeOut(m, fadeOut));
    }

    //
    // Update progresses all songs
    //
    public static void Update(float dt)
    {
      // Walks backwards so RemoveAt(i) skips no entry. Cases that continue keep the song; those
      // that break fall through to the cleanup after the switch.
      for (int i = m_playingMusics.Count - 1; i >= 0; i--)
      {
        Music m = m_playingMusics[i];
        switch (m.state)
        {
          case Music.State.FadeIn:
            m.fadeTime += dt;
            // Lerp clamps to 1, so volume is exactly 1 once fadeTime reaches fadeDuration.
            m.audioSource.volume = Mathf.Lerp(0, 1, m.fadeTime / m.fadeDuration);
            if (m.audioSource.volume != 1)
              continue;

            m.state = Music.State.Playing;

            continue;

          case Music.State.Playing:

            // At End?
            if (!m.atEndCalled && !m.audioSource.loop && (m.audioSource.clip.length - m.audioSource.time <= m_atEndTime))
            {
              m.atEndCalled = true;

              // notify 
              if (m_atEnd != null)
                m_atEnd();
            }

            // A non-looped clip that has ended is no longer playing and gets released.
            if (m.audioSource.isPlaying)
              continue;
            break;

          case Music.State.FadeOut:
            m.fadeTime += dt;
            m.audioSource.volume = Mathf.Lerp(1, 0, m.fadeTime / m.fadeDuration);
            if (m.audioSource.volume > 0)
              continue;
            break;
        }

        // Resetting to None lets FadeIn's None branch restart the holder on reuse.
        m.audioSource.Stop();
        m.audioSource.clip = null;
        m.state = Music.State.None;
        m.atEndCalled = false;

        // remove from playing list
        m_playingMusics.RemoveAt(i);

        // return to pool
        m_musicPool.Enqueue(m);
      }
    }

    //=============================================================
    // private
    //=============================================================
    static Music GetCreateMusic()
    {
      // get from pool
      if (m_musicPool.Count > 0)
        return m_musicPool.Dequeue();

      // create new
      GameObject go = new GameObject("@music" + (m_musicPool.Count + m_playingMusics.Count));
      // The object survives scene loads; the name above counts only playing songs because the pool
      // is empty here.
      GameObject.DontDestroyOnLoad(go);
      var m = new Music();
      m.audioSource = go.AddComponent<AudioSource>();
      m.audioSource.outputAudioMixerGroup = m_audioGroup;
      m.audioSource.playOnAwake = false;
      // Priority 0 is Unity's highest, so music is the last to be culled when voices run out.
      m.audioSource.priority = 0;
      return m;
    }


    static void FadeIn(Music music, float duration)
    {
      switch (music.state)
      {
        case Music.State.None:
          music.fadeDuration = duration;
          music.fadeTime = 0;
          music.state = Music.State.FadeIn;

          music.audioSource.volume = 0;
          music.audioSource.Play();
          break;

        case Music.State.FadeOut:
          music.fadeDuration = duration;
          // Resumes from the current volume: volume 0.25 with duration 2 gives fadeTime 0.5, so
          // Lerp starts at 0.25 without a jump.
          music.fadeTime = duration * music.audioSource.volume;
          music.state = Music.State.FadeIn;
          break;
      }
    }

    static void FadeOut(Music music, float duration)
    {
      switch (music.state)
      {
        case Music.State.FadeIn:
          music.fadeDuration = duration;
          // Mirrors the current volume: 0.75 with duration 4 gives fadeTime 1, and Lerp(1, 0,
          // 0.25) = 0.75. A song already fading out keeps its original duration.
          music.fadeTime = duration * (1 - music.audioSource.volume);
          music.state = Music.State.FadeOut;
          break;

        case Music.State.Playing:
          music.fadeDuration = duration;
          music.fadeTime = 0;
          music.state = Music.State.FadeOut;
          break;
      }
    }
  }
}
