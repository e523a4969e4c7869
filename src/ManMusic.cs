/*
 * Plays looping background music and pooled one-shot sound effects, looking clips up by ClipType.
 * Awake builds the clip table from the inspector list and adds the music source. Start queues the
 * menu theme for when splash screens finish and applies the saved sound setting. PlayOneShot moves
 * a source from the idle pool to the busy list, and Update moves it back once it stops playing, so
 * sources are reused instead of added for every sound.
 */
using UnityEngine;
using System.Collections.Generic;
using Singleton;

public class ManMusic : Manager<ManMusic> {

    private AudioSource m_MusicSource;
    [SerializeField]
    private List<AudioFile> m_AudioFiles = new List<AudioFile>();
    private List<AudioSource> m_OneShotSources = new List<AudioSource>();
    private List<AudioSource> m_UsedSources = new List<AudioSource>();
    private Dictionary<ClipType, AudioClip> m_Clips = new Dictionary<ClipType, AudioClip>();

    public enum ClipType {
        MenuTheme, 
        GameTheme,
        GemPickup,
        PlayerDead
    }

    [System.Serializable]
    public class AudioFile {

        public AudioClip m_AudioClip;
        public ClipType m_Type;
    }

    void Awake () {

        m_MusicSource = gameObject.AddComponent <AudioSource > ();
        m_MusicSource.loop = true;

        foreach ( AudioFile file in m_AudioFiles) {

            // A ClipType listed twice makes Dictionary.Add throw, and a type never listed makes
            // PlayClip and PlayOneShot throw KeyNotFoundException.
            m_Clips.Add(file.m_Type, file.m_AudioClip);
        }
    }

    void Start() {

        ManSplashScreen.inst.OnDoneLoadingSplashes += () => {

            PlayClip (ClipType.MenuTheme);
        };

        EnableMusic(ManSave.inst.m_SaveData.m_SoundsEnabled);
    }

    public void EnableMusic (bool enable) {

        ManSave.inst.m_SaveData.m_SoundsEnabled = enable;
        // Mutes all audio through the listener, effects included, not only m_MusicSource.
        AudioListener.volume = enable ? 1 : 0;
    }

    public void PlayClip (ClipType type) {

        m_MusicSource.clip = m_Clips [type];
        m_MusicSource.Play();
    }

    public void PlayOneShot( ClipType type, float volume = 1) {

        if (m_OneShotSources.Count == 0) {

            m_OneShotSources.Add(gameObject.AddComponent<AudioSource>());
            m_OneShotSources [0].loop = false;
        }

        m_OneShotSources[0].PlayOneShot(m_Clips [type], volume);
        m_UsedSources.Add(m_OneShotSources[0]);
        m_OneShotSources.RemoveAt(0);
    }

    void Update() {

        // Walking backwards keeps indices valid while RemoveAt shifts later items.
        for ( int i = m_UsedSources.Count - 1; i >= 0; i--) {

            if ( !m_UsedSources [i].isPlaying ) {

                m_OneShotSources.Add (m_UsedSources [i]);
                m_UsedSources.RemoveAt (i);
            }
        }
    }
}
