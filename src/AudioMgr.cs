/*
 * Keeps the player's music and sound-effect settings and applies them to FMOD Studio buses, and
 * starts music and sound events. Start loads the four settings from PlayerPrefs and calls
 * SettingsChanged, which saves them again, raises OnAudioSettingsChanged and sets the bus volumes.
 * Only one music instance is held at a time: TriggerMusic fades out the previous one before
 * creating the next, and the music parameter setters act on it only while it is valid. The Trigger
 * overloads hand the started instance to the caller, while the MaybeTrigger overloads do nothing
 * when sfx is off and release the instance at once.
 */
using System;
using UnityEngine;
using FMODUnity;
using FMOD;
using FMOD.Studio;

public class AudioMgr : KTSingleton<AudioMgr>
{
    [SerializeField][PrepopulateComponent]
    private Preview preview;

    [SerializeField][PrepopulateComponent]
    private StudioListener listener;

    private const string kMusicToggle = "MusicToggle";
    private const string kMusicVolume = "MusicVolume";
    private const string kSfxToggle = "SfxToggle";
    private const string kSfxVolume = "SfxVolume";

    public Action OnAudioSettingsChanged;

    private EventInstance musicInstance;

    /// <summary>
    /// Start writes these public fields directly, which skips the setters' equality checks and the
    /// toggle-to-volume coupling.
    /// </summary>
    public bool isMusicPlaying = true;

    public float musicVolume = 1.0f;

    public bool isSfxPlaying = true;

    public float sfxVolume = 1.0f;

    public bool IsMusicPlaying
    {
        get { return isMusicPlaying; }
        set
        {
            // Switching the toggle forces the volume to exactly 1 or 0, so turning music back on
            // restores full volume rather than any earlier slider value.
            if (isMusicPlaying != value)
            {
                isMusicPlaying = value;
                musicVolume = isMusicPlaying ? 1f : 0f;
                SettingsChanged();
            }
        }
    }

    public float MusicVolume
    {
        get { return musicVolume; }
        set
        {
            // Exact float comparison: assigning the current value neither saves nor raises the
            // event.
            if (musicVolume != value)
            {
                musicVolume = value;
                SettingsChanged();
            }
        }
    }

    public bool IsSfxPlaying
    {
        get { return isSfxPlaying; }
        set
        {
            if (isSfxPlaying != value)
            {
                isSfxPlaying = value;
                sfxVolume = isSfxPlaying ? 1f : 0f;
                SettingsChanged();
            }
        }
    }

    public float SfxVolume
    {
        get { return sfxVolume; }
        set
        {
            if (sfxVolume != value)
            {
                sfxVolume = value;
                SettingsChanged();
            }
        }
    }

    public void SettingsChanged()
    {
        // All four values are written on every change, whichever one changed.
        PlayerPrefs.SetInt(kMusicToggle, isMusicPlaying ? 1 : 0);
        PlayerPrefs.SetFloat(kMusicVolume, musicVolume);
        PlayerPrefs.SetInt(kSfxToggle, isSfxPlaying ? 1 : 0);
        PlayerPrefs.SetFloat(kSfxVolume, sfxVolume);

        if (OnAudioSettingsChanged != null)
        {
            OnAudioSettingsChanged();
        }

        // The buses only receive volumes, so the toggles take effect through the 0 or 1 volume
        // their setters store.
        GetBus("bus:/Master/Music").setVolume(musicVolume);

        // VO and Reverb follow the sfx volume, so muting sfx also silences them.
        GetBus("bus:/Master/SFX").setVolume(sfxVolume);
        GetBus("bus:/Master/VO").setVolume(sfxVolume);
        GetBus("bus:/Master/Reverb").setVolume(sfxVolume);
    }

    /// <summary>
    /// When getBus fails, the error and path are logged and the handle that getBus wrote is
    /// returned anyway, so callers always get a Bus value.
    /// </summary>
    public static FMOD.Studio.Bus GetBus(string path)
    {
        FMOD.Studio.Bus bus = new FMOD.Studio.Bus();
        FMOD.RESULT result = RuntimeManager.StudioSystem.getBus(path, out bus);
        if (result != FMOD.RESULT.OK)
        {
            Debug.LogErrorFormat("Failed to get bus at path : {0} | Error : {1}", path, result);
        }
        return bus;
    }

    public override void Awake()
    {
        base.Awake();
        uint version;
        RuntimeManager.LowlevelSystem.getVersion(out version);
    }

    // Use this for initialization
    void Start()
    {
        // Missing keys default to on and 1.0, so a first run plays everything at full volume.
        isMusicPlaying = PlayerPrefs.GetInt(kMusicToggle, 1) > 0;
        musicVolume = PlayerPrefs.GetFloat(kMusicVolume, 1.0f);
        isSfxPlaying = PlayerPrefs.GetInt(kSfxToggle, 1) > 0;
        sfxVolume = PlayerPrefs.GetFloat(kSfxVolume, 1.0f);
        SettingsChanged();
    }

    /// <summary>
    /// Re-applies the current settings to the buses without changing them.
    /// </summary>
    void OnMuteSwitchChanged(bool muted)
    {
        SettingsChanged();
    }

    //*** Music **************************************
    string currentMusicEvent = string.Empty;

    public void TriggerMusic(string trigger)
    {
        // Triggering the event already playing is ignored, so the music does not restart.
        if (currentMusicEvent == trigger)
            return;
        currentMusicEvent = trigger;
        if (MiscConsts.kVerboseAudioLogging)
        {
        }
        if (musicInstance.isValid())
        {
            musicInstance.stop(STOP_MODE.ALLOWFADEOUT);
        }
        musicInstance = RuntimeManager.CreateInstance(trigger);
        musicInstance.start();
    }

    public void StopMusic()
    {
        // Clearing the name lets a later TriggerMusic with the same path start the music again.
        currentMusicEvent = string.Empty;
        if (musicInstance.isValid())
        {
            musicInstance.stop(STOP_MODE.ALLOWFADEOUT);
        }
    }

    public void SetMusicCountdown(float countdown)
    {
        // The parameter names used by these setters must exist on the music event; with no valid
        // instance the call does nothing.
        if (musicInstance.isValid())
        {
            musicInstance.setParameterValue("Countdown", countdown);
        }
    }

    public void SetMusicTimer(float countdown)
    {
        if (musicInstance.isValid())
        {
            musicInstance.setParameterValue("Timer", countdown);
        }
    }

    public void SetMusicDuck(float duck)
    {
        if (musicInstance.isValid())
        {
            musicInstance.setParameterValue("Duck", duck);

        }
    }

    //*** SFX **************************************
    public EventInstance Trigger(string trigger)
    {
        if (MiscConsts.kVerboseAudioLogging)
        {
        }
        // The instance is not released here, so the caller owns it and must stop and release it.
        EventInstance ei = RuntimeManager.CreateInstance(trigger);
        ei.start();

        return ei;
    }

    public EventInstance Trigger(string trigger, Transform tr)
    {
        if (MiscConsts.kVerboseAudioLogging)
        {
        }
        EventInstance eventInstance = RuntimeManager.CreateInstance(trigger);
        eventInstance.start();

        // A null transform leaves the event unpositioned; otherwise the event follows the object
        // and uses its Rigidbody, if any.
        if (tr != null)
        {
            RuntimeManager.AttachInstanceToGameObject(eventInstance, tr, tr.GetComponent<Rigidbody>());
            eventInstance.set3DAttributes(tr.position.To3DAttributes());
        }

        return eventInstance;
    }

    public EventInstance Trigger(string trigger, Vector3 pos)
    {
        if (MiscConsts.kVerboseAudioLogging)
        {
        }
        EventInstance eventInstance = RuntimeManager.CreateInstance(trigger);
        eventInstance.start();
        eventInstance.set3DAttributes(pos.To3DAttributes());
        return eventInstance;
    }

    public void MaybeTrigger(string trigger)
    {
        // Unlike Trigger, these overloads check isSfxPlaying and return no handle.
        if (!isSfxPlaying)
            return;
        if (MiscConsts.kVerboseAudioLogging)
        {
        }
        EventInstance ei = RuntimeManager.CreateInstance(trigger);
        ei.start();
        // Releasing right after start lets FMOD destroy the instance once the event stops, since
        // nothing keeps a reference to it.
        ei.release();
    }

    public void MaybeTrigger(string trigger, Transform tr)
    {
        if (!isSfxPlaying)
            return;
        if (MiscConsts.kVerboseAudioLogging)
        {
        }
        EventInstance eventInstance = RuntimeManager.CreateInstance(trigger);
        eventInstance.start();

        if (tr != null)
        {
            RuntimeManager.AttachInstanceToGameObject(eventInstance, tr, tr.GetComponent<Rigidbody>());
            eventInstance.set3DAttributes(tr.position.To3DAttributes());
        }
        eventInstance.release();
    }

    public void MaybeTrigger(string trigger, Vector3 pos)
    {
        if (!isSfxPlaying)
            return;
        if (MiscConsts.kVerboseAudioLogging)
        {
        }
        EventInstance eventInstance = RuntimeManager.CreateInstance(trigger);
        eventInstance.start();
        eventInstance.set3DAttributes(pos.To3DAttributes());
        eventInstance.release();
    }

    public void SetListenerPos(Vector3 pos)
    {
        listener.SetPosition(pos);
    }
}
