/*
 * Centralizes game audio: Initialize creates a fixed pool of one-shot sources and one looping
 * music source, Start builds a name-to-clip table from the generic and scene clip lists, and
 * ambient loops are drawn from the pool and kept on a stack. Every PlaySound variant goes through
 * PlaySoundInternal, which takes the first idle pool source, resolves the clip by name and plays
 * it now or after a coroutine delay. Update drives the music fade-out, fade-in and delayed start,
 * plus per-sound fades, then calls the UpdateManager hook. Initialize must run first, the clip
 * table only exists after Start, and the sound and music switches persist in PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Classic 2D/3D audio manager.
/// Use 2D audio wherever possible, 3D audio sparingly ( only when entity is visible by camera ).
/// </summary>
public class AudioManager : MonoBehaviour
{
    public string GENERIC_SOUNDS_PATH;

    public string SCENE_SOUNDS_PATH;

    /// <summary>
    /// Pool size. If it is not positive, Initialize logs an error and builds nothing, leaving the
    /// source array and lists null.
    /// </summary>
    public int AUDIO_SOURCES = 0;

    public bool SoundsEnabled;

    public bool MusicsEnabled;

    private AudioSource[] m_aSources;

    private Dictionary<string, AudioClip> m_kSoundsHash;

    public List<AudioClip> GenericAudioClips = new List<AudioClip>();

    public List<AudioClip> SceneAudioClips = new List<AudioClip>();

    private AudioSource m_pMusic;

    private AudioClip m_pNextMusicClip;

    /// <summary>
    /// Pool sources started by PlayAmbientSound, kept so StopAmbientSounds can stop them all at
    /// once.
    /// </summary>
    private Stack<AudioSource> m_aAmbients;

    private List<AudioSource> m_kFadingSoundsList;

    /// <summary>
    /// Fade duration in seconds for each source in m_kFadingSoundsList; each frame Update subtracts
    /// deltaTime divided by this value from the source's volume.
    /// </summary>
    private Dictionary<AudioSource, float> m_kFadeTimes;

    /// <summary>
    /// Scene AudioSources that already had a clip when Initialize ran; the sounds switch mutes and
    /// unmutes them.
    /// </summary>
    private List<AudioSource> m_k3DSoundsList;

    private bool m_bFadeMusic;

    private bool m_bFadeInMusic;

    private float m_fFadeStartTime;

    private float m_fFadeInStartTime;
    /// <summary>
    /// Shared by fade-out and fade-in, so starting one overwrites the duration the other uses.
    /// </summary>
    private float m_fFadeDuration;

    private float m_fFadeStartVolume;

    private float m_fFadeEndVolume;

    private float m_fNextMusicStartTime;

    private float m_fNextMusicDelay;

    /// <summary>
    /// Volume applied when Update starts the clip queued by PlayMusicDelayed.
    /// </summary>
    private float m_fDelayedMusicVol = 1;

    /// <summary>
    /// Music position saved by PauseSources and written back by ResumeSources.
    /// </summary>
    private float m_fLastMusicOffset;

    private bool m_bSourcesPaused;

    private bool m_bMusicDelayed;

    /// <summary>
    /// Whether music was playing at pause; ResumeSources restarts it only in that case.
    /// </summary>
    private bool m_bMusicPlayingOnPause;

    /// <summary>
    /// Name passed to the last PlayMusicInternal call. It is cleared when music stops or finishes
    /// fading out, and GameAudioManager.IsPlayingMusic compares against it.
    /// </summary>
    private string m_strLastMusic = string.Empty;

    public virtual void Initialize()
    {
        if (AUDIO_SOURCES <= 0)
        {
            Debug.LogError("[ ERROR ] : AudioManager::Initialize -> please specify pool size in the inspector!");
            return;
        }

        if (GenericAudioClips == null)
        {
            Debug.LogError("[ ERROR ] : AudioManager::Initialize -> GenericAudioClips are empty!");
            return;
        }

        if (SceneAudioClips == null)
        {
            Debug.LogError("[ ERROR ] : AudioManager::Initialize -> SceneAudioClips are empty!");
            return;
        }

        // A missing key defaults to 1, so both switches start on.
        SoundsEnabled = PlayerPrefs.GetInt("SoundsEnabled", 1) > 0;
        MusicsEnabled = PlayerPrefs.GetInt("MusicsEnabled", 1) > 0;

        #region 3d sounds
        m_k3DSoundsList = new List<AudioSource>();
        // This runs before the pool is added, and pool sources have no clip anyway, so only
        // pre-existing scene sources that have a clip land in the list.
        AudioSource[] all = AudioSource.FindObjectsOfType<AudioSource>();

        for (int a = 0; a < all.Length; a++)
            if (all[a].clip != null)
                m_k3DSoundsList.Add(all[a]);
        #endregion

        m_aAmbients = new Stack<AudioSource>();
        m_kFadingSoundsList = new List<AudioSource>();
        m_kFadeTimes = new Dictionary<AudioSource, float>();

        m_aSources = new AudioSource[AUDIO_SOURCES];

        // create pool of sound sources
        for (int a = 0; a < AUDIO_SOURCES; ++a)
        {
            m_aSources[a] = gameObject.AddComponent<AudioSource>();
            m_aSources[a].playOnAwake = false;
            m_aSources[a].loop = false;
        }

        // create additional source for music
        m_pMusic = gameObject.AddComponent<AudioSource>();
        m_pMusic.playOnAwake = false;
        m_pMusic.loop = true;

        AudioListener.volume = 1.0f;
    }

    void Start()
    {
        // Clip names are the keys, compared ordinally. Dictionary.Add throws if a name appears
        // twice across both lists, so names must be unique.
        m_kSoundsHash = new Dictionary<string, AudioClip>(System.StringComparer.Ordinal);

        for (int a = 0; a < GenericAudioClips.Count; a++)
        {
            AudioClip clip = GenericAudioClips[a];
            if (clip != null)
                m_kSoundsHash.Add(clip.name, clip);
            else
            { Debug.LogError("Sound missing in GenericAudioClips!"); }
        }

        for (int a = 0; a < SceneAudioClips.Count; a++)
        {
            AudioClip clip = SceneAudioClips[a];
            if (clip != null)
                m_kSoundsHash.Add(clip.name, clip);
            else
            { Debug.LogError("Sound missing in SceneAudioClips!"); }
        }
    }

    /// <summary>
    /// Needs m_kSoundsHash, which Start creates. Old scene names are removed from the table first
    /// so the new set can be added; null entries stay in the list but are never hashed.
    /// </summary>
    public void ReplaceSceneClips(AudioClip[] aNewClips)
    {
        for (int a = 0; a < this.SceneAudioClips.Count; a++)
        {
            var clip = this.SceneAudioClips[a];
            if (clip != null)
                m_kSoundsHash.Remove(clip.name);
        }

        this.SceneAudioClips.Clear();
        for (int a = 0; a < aNewClips.Length; a++)
        {
            this.SceneAudioClips.Add(aNewClips[a]);
            if (aNewClips[a] != null)
                m_kSoundsHash.Add(aNewClips[a].name, aNewClips[a]);
        }
    }

    public virtual void PlayMusic(string strMusicName, float fVolume)
    {
        PlayMusicInternal(strMusicName, 0f, fVolume, 0);
    }

    public virtual void PlayMusic(string strMusicName, float fVolume, float startOffset)
    {
        PlayMusicInternal(strMusicName, 0f, fVolume, startOffset);
    }

    /// <summary>
    /// Only records the request. Update plays the clip once Time.time reaches the call time plus
    /// fDelay, e.g. a call at 10 s with a delay of 2 starts on the first frame at or after 12 s,
    /// and only while music is enabled. m_strLastMusic is not updated.
    /// </summary>
    public virtual void PlayMusicDelayed(string strMusicName, float fDelay, float fVolume)
    {
        m_fNextMusicStartTime = Time.time;
        m_fNextMusicDelay = fDelay;
        m_fDelayedMusicVol = fVolume;
        m_pNextMusicClip = GetSoundClip(strMusicName);
        m_bMusicDelayed = true;
    }

    /// <summary>
    /// Clip, offset and volume are assigned even when music is disabled, so EnableMusics can start
    /// this clip later. A positive delay restarts the source through PlayDelayed; otherwise Play is
    /// called only if the source is not already playing.
    /// </summary>
    private void PlayMusicInternal(string strMusicName, float fDelay, float fVolume, float fStartOffset = 0.0f)
    {
        Debug.LogWarning("PlayMusicInternal ---> " + strMusicName + " vol = " + fVolume);

        m_strLastMusic = strMusicName;

        m_pMusic.clip = GetSoundClip(strMusicName);
        m_pMusic.time = fStartOffset;
        m_pMusic.volume = fVolume;

        if (MusicsEnabled)
        {
            if (fDelay > 0)
            {
                m_pMusic.Stop();
                m_pMusic.PlayDelayed(fDelay);
            }
            else if (!m_pMusic.isPlaying)
            {
                m_pMusic.Play();
            }
        }
    }

    protected string GetLastMusic()
    {
        return m_strLastMusic;
    }

    public virtual void SetMusicVolume(float fVolume)
    {
        m_pMusic.volume = fVolume;
    }

    public virtual float GetMusicVolume()
    {
        return m_pMusic.volume;
    }

    public virtual void StopMusic()
    {
        if (m_pMusic != null)
        {
            m_bFadeMusic = false;
            m_bFadeInMusic = false;
            m_bMusicDelayed = false;
            m_pMusic.Stop();
            m_strLastMusic = string.Empty;
        }
    }

    /// <summary>
    /// Starts a linear fade from the current volume. Update computes (1 − elapsed/duration) × start
    /// volume, e.g. from 0.8 over 2 s the volume is 0.6 after 0.5 s. At zero it stops and rewinds
    /// the music and clears the last music name.
    /// </summary>
    public virtual void FadeOutMusic(float fDuration)
    {
        if (m_pMusic != null)
        {
            m_bFadeMusic = true;
            m_fFadeDuration = fDuration;
            m_fFadeStartTime = Time.time;
            m_fFadeStartVolume = m_pMusic.volume;
        }
    }

    /// <summary>
    /// Starts the clip at volume 0 and cancels any fade-out. Update sets the volume to
    /// elapsed/duration clamped to 0..1 and ends the fade once it reaches fEndVolume, e.g. a
    /// duration of 4 and an end of 0.5 stop at 0.5 after 2 s. The fade clock starts at this call
    /// even when fDelay postpones playback.
    /// </summary>
    public virtual void FadeInMusic(string strMusicName, float fDuration, float fEndVolume = 1.0f, float fOffset = 0.0f, float fDelay = 0.0f)
    {
        PlayMusicInternal(strMusicName, fDelay, 0.0f, fOffset);

        if (m_pMusic != null)
        {
            m_bFadeMusic = false;
            m_bFadeInMusic = true;
            m_fFadeDuration = fDuration;
            m_fFadeInStartTime = Time.time;
            m_fFadeEndVolume = fEndVolume;
            m_pMusic.volume = 0.0f;
        }
    }

    /// <summary>
    /// Skips a name whose clip is already on the ambient stack. The ambient loops on a pool source,
    /// and a null result (sounds off or pool busy) is still pushed.
    /// </summary>
    public virtual void PlayAmbientSound(string strAmbientName, float fVolume)
    {
        if (IsPlayingAmbient(strAmbientName)) { return; }

        AudioSource source = PlaySoundInternal(strAmbientName, fVolume, true, false, 0f);
        m_aAmbients.Push(source);
    }

    /// <summary>
    /// Compares the stored clip's name with the given string exactly as passed.
    /// </summary>
    private bool IsPlayingAmbient(string strAmbientName)
    {
        if (m_aAmbients == null) { return false; }

        foreach (AudioSource source in m_aAmbients)
        {
            if (source != null && source.clip != null && source.clip.name == strAmbientName)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Pops exactly the count taken at the start, so the stack ends empty; null entries and sources
    /// without a clip are discarded without a Stop.
    /// </summary>
    public virtual void StopAmbientSounds()
    {
        if (m_aAmbients == null) { return; }

        int rCount = m_aAmbients.Count;

        if (rCount <= 0) { return; }

        for (int a = 0; a < rCount; a++)
        {
            AudioSource source = m_aAmbients.Pop();

            if (source == null || source.clip == null)
            { continue; }
            source.Stop();
        }
    }

    /// <summary>
    /// Plays on the caller's own source, outside the pool; only the sounds switch is checked.
    /// </summary>
    public virtual void Play3DSound(AudioSource pSource)
    {
        if (!SoundsEnabled)
            return;

        pSource.Play();
    }

    public virtual void Play3DSound(AudioSource pSource, AudioClip pClip)
    {
        if (!SoundsEnabled)
            return;

        pSource.clip = pClip;
        pSource.Play();
    }

    /// <summary>
    /// playInPause lets this sound be heard during a pause, because PlaySoundInternal then raises
    /// AudioListener.volume.
    /// </summary>
    public virtual void PlaySound(string strSoundName, bool playInPause = false)
    {
        PlaySoundInternal(strSoundName, 1f, false, false, 0f, 0, playInPause, 1f);
    }

    /// <summary>
    /// Stops every pool source whose current clip has exactly this name, including pool sources
    /// used by ambients.
    /// </summary>
    public virtual void StopSound(string strSoundName)
    {
        for (int a = 0; a < AUDIO_SOURCES; a++)
        {
            if (m_aSources[a] == null || m_aSources[a].clip == null)
            { continue; }

            if (m_aSources[a].clip.name == strSoundName)
            {
                m_aSources[a].Stop();
            }
        }
    }

    /// <summary>
    /// Update lowers the volume from its starting 1 by deltaTime / fFadeTime each frame, so
    /// fFadeTime is the seconds to silence, e.g. 2 s loses 0.5 per second. The source is then
    /// stopped and dropped from the list; nothing is queued if no source was obtained.
    /// </summary>
    public virtual void PlaySoundWithFade(string strSoundName, float fFadeTime)
    {
        AudioSource source = PlaySoundInternal(strSoundName, 1f, false, false, 0f);
        if (source != null)
        {
            m_kFadingSoundsList.Add(source);
            m_kFadeTimes[source] = fFadeTime;
        }
    }

    public virtual void PlaySoundDelayed(string strSoundName, float fDelay)
    {
        PlaySoundInternal(strSoundName, 1f, false, false, fDelay);
    }

    public virtual void PlaySoundDelayed(string strSoundName, float fVolume, float fDelay)
    {
        PlaySoundInternal(strSoundName, fVolume, false, false, fDelay);
    }

    public virtual void PlaySoundDelayed(string strSoundName, float fVolume, bool bLooping, float fDelay)
    {
        PlaySoundInternal(strSoundName, fVolume, bLooping, false, fDelay);
    }

    public virtual void PlaySoundDelayed(string strSoundName, float fVolume, bool bLooping, float fDelay, float fPan)
    {
        PlaySoundInternal(strSoundName, fVolume, bLooping, false, fDelay, fPan);
    }

    public virtual void PlaySound(string strSoundName, float fVolume)
    {
        PlaySoundInternal(strSoundName, fVolume, false, false, 0f);
    }

    public virtual void PlaySound(string strSoundName, float fVolume, bool bLooping)
    {
        PlaySoundInternal(strSoundName, fVolume, bLooping, false, 0f);
    }

    public virtual void PlaySound(string strSoundName, float fVolume, float fPan)
    {
        PlaySoundInternal(strSoundName, fVolume, false, false, 0f, fPan);
    }

    public virtual void PlaySound(string strSoundName, float fVolume, bool bLooping, bool bPlayOnAwake)
    {
        PlaySoundInternal(strSoundName, fVolume, bLooping, bPlayOnAwake, 0f);
    }

    public virtual void PlaySoundWithPitch(string strSoundName, float fVolume, float fPitch)
    {
        PlaySoundInternal(strSoundName, fVolume, false, false, 0f, 0f, false, fPitch);
    }

    /// <summary>
    /// Random.Range with ints excludes its max, hence the + 1: min 1 and max 3 pick 1 to 3. Values
    /// up to 9 get a leading zero, so "hit" with 2 requests "hit02".
    /// </summary>
    public virtual void PlaySoundRangeMinMax(string strSoundName, int iRangeMin, int iRangeMax, float fVolume)
    {
        int iRange = Random.Range(iRangeMin, iRangeMax + 1);

        string sRange = string.Empty + iRange;

        if (iRange <= 9)
        {
            sRange = "0" + iRange;
        }

        PlaySoundInternal(strSoundName + sRange, fVolume, false, false, 0f);
    }

    public virtual void PlaySoundRangeMinMax(string strSoundName, int iRangeMin, int iRangeMax)
    {
        int iRange = Random.Range(iRangeMin, iRangeMax + 1);

        string sRange = string.Empty + iRange;

        if (iRange <= 9)
        {
            sRange = "0" + iRange;
        }

        PlaySoundInternal(strSoundName + sRange, 1f, false, false, 0f);
    }

    /// <summary>
    /// Picks 0 to iRange − 1 with no zero padding, e.g. iRange 3 can request "step2".
    /// </summary>
    public virtual void PlaySoundRangeMinMax(string strSoundName, int iRange)
    {
        PlaySoundInternal(strSoundName + Random.Range(0, iRange), 1f, false, false, 0f);
    }

    public virtual void PlaySoundRangeMinMax(string strSoundName, int iRange, float fVolume)
    {
        PlaySoundInternal(strSoundName + Random.Range(0, iRange), fVolume, false, false, 0f);
    }

    /// <summary>
    /// Here iRangeMax is excluded and no padding is added, unlike the padded overloads.
    /// </summary>
    public virtual void PlaySoundRangeMinMaxWithPitch(string strSoundName, int iRangeMin, int iRangeMax, float fVolume, float fPitch)
    {
        PlaySoundInternal(strSoundName + Random.Range(iRangeMin, iRangeMax), fVolume, false, false, 0f, 0f, false, fPitch);
    }

    public virtual void PlaySoundRangeMinMax(string strSoundName, int iRange, float fVolume, bool bLooping)
    {
        PlaySoundInternal(strSoundName + Random.Range(0, iRange), fVolume, bLooping, false, 0f);
    }

    public virtual void PlaySoundRangeMinMax(string strSoundName, int iRange, float fVolume, bool bLooping, bool bPlayOnAwake)
    {
        PlaySoundInternal(strSoundName + Random.Range(0, iRange), fVolume, bLooping, bPlayOnAwake, 0f);
    }

    public virtual void PlaySoundRangeMinMax(string strSoundName, int iRange, float fVolume, bool bLooping, bool bPlayOnAwake, float fPan)
    {
        PlaySoundInternal(strSoundName + Random.Range(0, iRange), fVolume, bLooping, bPlayOnAwake, 0f, fPan);
    }

    /// <summary>
    /// Uses the dictionary indexer, so an unknown name throws KeyNotFoundException instead of
    /// returning null, and no folder prefix is stripped.
    /// </summary>
    public AudioClip GetAudioClip(string strSoundName)
    {
        return m_kSoundsHash[strSoundName];
    }

    /// <summary>
    /// Returns the first pool source that is not playing, in array order, or null when every source
    /// is busy; callers then drop the sound. Sources muted by a pause still count as playing.
    /// </summary>
    private AudioSource GetValidSource()
    {
        for (int a = 0; a < AUDIO_SOURCES; ++a)
        {
            if (!m_aSources[a].isPlaying)
            {
                return m_aSources[a];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null without playing when sounds are off or no source is free. Volume, loop, clip,
    /// pitch, mute and pan are set on every call because pooled sources keep the settings from
    /// their previous use.
    /// </summary>
    private AudioSource PlaySoundInternal(string strSoundName, float fVolume, bool bLooping, bool bPlayOnAwake, float fDelay, float fPan = 0f, bool playInPause = false, float fPitch = 1f)
    {
        if (!SoundsEnabled) { return null; }

        AudioSource pSource = GetValidSource();

        if (pSource == null)
        {
            return null;
        }

        pSource.volume = fVolume;
        pSource.loop = bLooping;
        pSource.clip = GetSoundClip(strSoundName);
        pSource.playOnAwake = false;
        pSource.pitch = fPitch;
        pSource.mute = false;
        pSource.panStereo = fPan;

        // While paused, a normal sound drops the listener volume to 0 so the pause stays silent;
        // playInPause raises it to 1 instead.
        if (playInPause)
            AudioListener.volume = 1.0f;
        else if (m_bSourcesPaused)
        {
            AudioListener.volume = 0.0f;
        }

        if (fDelay <= 0.0f)
        {
            pSource.Play();
        }
        else
        {
            // The configured source is returned but not started. After the wait, the coroutine
            // requests the sound again and takes whichever source is free at that point.
            StartCoroutine(PlaySoundTask(strSoundName, fVolume, bLooping, bPlayOnAwake, fDelay, fPan, fPitch));
        }

        return pSource;
    }

    private System.Collections.IEnumerator PlaySoundTask(string strSoundName, float fVolume, bool bLooping, bool bPlayOnAwake, float fDelay, float fPan, float fPitch)
    {
        yield return new WaitForSeconds(fDelay);

        PlaySoundInternal(strSoundName, fVolume, bLooping, bPlayOnAwake, 0f, fPan, false, fPitch);
    }

    /// <summary>
    /// Stops pool, ambient and music sources; StopAmbientSounds also empties the ambient stack.
    /// </summary>
    public void StopAllSources()
    {
        for (int a = 0; a < AUDIO_SOURCES; a++)
        {
            m_aSources[a].Stop();
        }

        StopAmbientSounds();
        StopMusic();
    }

    private void Disable3DSounds()
    {
        for (int a = 0; a < m_k3DSoundsList.Count; a++)
        {
            // Destroyed sources compare equal to null in Unity. They are removed and the index is
            // stepped back so the next entry is not skipped.
            if (m_k3DSoundsList[a] == null) { m_k3DSoundsList.RemoveAt(a); a--; }
            else { m_k3DSoundsList[a].mute = true; }
        }
    }

    private void Enable3DSounds()
    {
        for (int a = 0; a < m_k3DSoundsList.Count; a++)
        {
            if (m_k3DSoundsList[a] == null) { m_k3DSoundsList.RemoveAt(a); a--; }
            else { m_k3DSoundsList[a].mute = false; }
        }
    }

    /// <summary>
    /// Persisted so Initialize restores it on the next launch. Pool sounds already playing keep
    /// running; the flag only refuses new ones, and WorldAmbientSound reads it every frame to mute
    /// itself.
    /// </summary>
    public void DisableSounds()
    {
        SoundsEnabled = false;
        PlayerPrefs.SetInt("SoundsEnabled", 0);
        PlayerPrefs.Save();

        Disable3DSounds();
    }

    public void EnableSounds()
    {
        SoundsEnabled = true;
        PlayerPrefs.SetInt("SoundsEnabled", 1);
        PlayerPrefs.Save();

        Enable3DSounds();
    }

    public void DisableMusics()
    {
        MusicsEnabled = false;
        PlayerPrefs.SetInt("MusicsEnabled", 0);
        PlayerPrefs.Save();

        StopMusic();
    }

    public void EnableMusics()
    {
        MusicsEnabled = true;
        PlayerPrefs.SetInt("MusicsEnabled", 1);
        PlayerPrefs.Save();

        // Replays the clip last assigned by PlayMusicInternal, which stays set while music is
        // disabled.
        m_pMusic.Play();
    }

    /// <summary>
    /// The m_bSourcesPaused guard keeps repeated calls from overwriting the saved offset. Music is
    /// muted, not stopped, and its position and playing state are kept for ResumeSources.
    /// </summary>
    private void PauseSources()
    {
        if (m_bSourcesPaused)
        { return; }

        if (m_aSources == null)
        { return; }

        m_bSourcesPaused = true;

        for (int a = 0; a < AUDIO_SOURCES; a++)
        {
            if (m_aSources[a] != null)
                m_aSources[a].mute = true;
        }

        m_pMusic.mute = true;

        m_fLastMusicOffset = m_pMusic.time;
        m_bMusicPlayingOnPause = m_pMusic.isPlaying;

        AudioListener.volume = 0.0f;
    }

    /// <summary>
    /// Only the part after the last '/' is looked up, e.g. "Music/Level1/theme" resolves to
    /// "theme". Returns null for empty input, before Start has built the table, or for an unknown
    /// name, which also logs a warning.
    /// </summary>
    private AudioClip GetSoundClip(string strClip)
    {
        if (string.IsNullOrEmpty(strClip))
        {
            return null;
        }

        string[] components = strClip.Split('/');
        string name = components[components.Length - 1];

        if (m_kSoundsHash == null)
        { return null; }

        AudioClip clip = null;
        m_kSoundsHash.TryGetValue(name, out clip);

        if (clip == null)
        {
            Debug.LogWarning("[ WARNING ] : AudioManager::PlaySound -> sound not found ! " + name);
            return null;
        }

        return clip;
    }

    /// <summary>
    /// Pool sources and music are unmuted only if their switch is on. The music is set back to the
    /// saved offset and restarted only if it was playing at pause.
    /// </summary>
    private void ResumeSources()
    {
        if (!m_bSourcesPaused)
        { return; }

        if (m_aSources == null)
        { return; }

        m_bSourcesPaused = false;

        if (SoundsEnabled)
        {
            for (int a = 0; a < AUDIO_SOURCES; a++)
            {
                if (m_aSources[a] != null)
                    m_aSources[a].mute = false;
            }
        }
        if (MusicsEnabled)
        {
            m_pMusic.mute = false;
            m_pMusic.time = m_fLastMusicOffset;
            if (m_bMusicPlayingOnPause)
                m_pMusic.Play();
        }

        AudioListener.volume = 1.0f;

        // Enable all world ambient sounds, if sounds are enabled
        WorldAmbientSound[] worldAmbForRes = FindObjectsOfType<WorldAmbientSound>();

        int rLen = worldAmbForRes.Length;

        for (int i = 0; i < rLen; i++)
        {
            worldAmbForRes[i].gameObject.GetComponent<AudioSource>().mute = !SoundsEnabled;
        }
    }

    /// <summary>
    /// Empty per-frame hook for subclasses, called at the end of Update after the fades.
    /// </summary>
    public virtual void UpdateManager() { }

    protected void Update()
    {
        #region handle fades

        // The music fades and the delayed start run only while music is enabled; with it off they
        // stay pending.
        if (MusicsEnabled)
        {
            if (m_bFadeMusic && m_pMusic != null)
            {
                float fFadeAmount = 1.0f - Mathf.Clamp01((Time.time - m_fFadeStartTime) / m_fFadeDuration);

                m_pMusic.volume = fFadeAmount * m_fFadeStartVolume;

                if (m_pMusic.volume <= 0.0f)
                {
                    m_pMusic.time = 0.0f;
                    m_pMusic.Stop();

                    m_bFadeMusic = false;
                    m_strLastMusic = string.Empty;

                }
            }

            if (m_bFadeInMusic && m_pMusic != null)
            {
                float fFadeAmount = Mathf.Clamp01((Time.time - m_fFadeInStartTime) / m_fFadeDuration);

                m_pMusic.volume = fFadeAmount;

                // The fade ends once the clamped ratio reaches the requested end volume, which
                // leaves the volume at that ratio.
                if (m_pMusic.volume >= m_fFadeEndVolume)
                {
                    m_bFadeInMusic = false;
                }
            }

            if (m_bMusicDelayed && (Time.time - m_fNextMusicStartTime) >= m_fNextMusicDelay)
            {
                m_bMusicDelayed = false;

                m_pMusic.clip = m_pNextMusicClip;
                m_pMusic.volume = m_fDelayedMusicVol;
                m_pMusic.Play();
            }
        }

        if (SoundsEnabled)
        {
            if (m_kFadingSoundsList != null)
            {
                int rCount = m_kFadingSoundsList.Count;

                if (rCount > 0)
                {
                    // Both rCount and a are decremented after RemoveAt, so the loop visits the
                    // shifted next entry and stops at the new end.
                    for (int a = 0; a < rCount; a++)
                    {
                        AudioSource source = m_kFadingSoundsList[a];

                        source.volume -= Time.deltaTime / m_kFadeTimes[source];

                        if (source.volume <= 0)
                        {
                            source.Stop();
                            m_kFadingSoundsList.RemoveAt(a);

                            rCount--;
                            a--;
                        }
                    }
                }
            }
        }

        #endregion

        UpdateManager();
    }

    /// <summary>
    /// OnPause and OnResume are the only callers of PauseSources and ResumeSources.
    /// </summary>
    protected void OnPause()
    {
        PauseSources();
    }

    protected void OnResume()
    {
        ResumeSources();
    }

    /// <summary>
    /// Current playback position of the music source, in seconds.
    /// </summary>
    public float CurrentMusicOffset()
    {
        return m_pMusic.time;
    }
}
