/*
 * Plays sound effects and music from clip lists held in a SoundsSO asset, through a static
 * instance set up in Awake. The first AudioSource on the object plays effects, and an optional
 * second one plays music. Start picks menu or gameplay music from the scene's build index. The
 * static calls read the instance, so Awake must have run before they are used.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(AudioSource))]

public class AudioManager : MonoBehaviour
{
    [SerializeField] private SoundsSO SO;
    private static AudioManager instance;
    private AudioSource audioSource;
    private AudioSource musicSource;
    private void Awake()
    {
        if (!instance)
        {
            instance = this;
            // sources[0] exists because RequireComponent guarantees at least one AudioSource; a
            // second one, if present, becomes the music source.
            AudioSource[] sources = GetComponents<AudioSource>();
            audioSource = sources[0];
            musicSource = sources.Length > 1 ? sources[1] : null;
        }
    }

    private void Start()
    {
        if (SceneManager.GetActiveScene().buildIndex == 0)
        {
            PlayMusic(MusicType.MainMenu);
        }
        else
        {
            PlayMusic(MusicType.Gameplay);
        }
    }

    public static void PlaySound(SoundType sound, AudioSource source = null, float volume = 1f)
    {
        // The enum value is used as the array index, so SoundType.Click reads sounds[0].
        SoundList soundList = instance.SO.sounds[(int)sound];
        AudioClip[] clips = soundList.sounds;

        if (clips.Length == 0)
        {
            Debug.LogWarning($"No audio clips found for sound type: {sound}");
            return;
        }

        // Random.Range with ints excludes the upper bound, so with three clips the index is 0, 1
        // or 2.
        AudioClip randomClip = clips[Random.Range(0, clips.Length)];

        if (source)
        {
            source.outputAudioMixerGroup = soundList.mixer;
            source.clip = randomClip;
            // Caller and list volumes multiply: a volume of 0.5 with a list volume of 0.8 gives
            // 0.4.
            source.volume = volume * soundList.volume;
            source.Play();
        }

        else
        {
            instance.audioSource.outputAudioMixerGroup = soundList.mixer;
            // PlayOneShot lets effects overlap on the shared source instead of replacing its clip,
            // as the branch above does.
            instance.audioSource.PlayOneShot(randomClip, volume * soundList.volume);
        }
    }

    public static void PlayMusic(MusicType music, float volume = 1f)
    {
        SoundList soundList = instance.SO.music[(int)music];
        AudioClip[] clips = soundList.sounds;
        // Every music list needs at least one clip. Without a second AudioSource no music plays.
        if (!instance.musicSource) return;
        AudioClip randomClip = clips[Random.Range(0, clips.Length)];

        instance.musicSource.outputAudioMixerGroup = soundList.mixer;
        instance.musicSource.clip = randomClip;
        instance.musicSource.volume = volume * soundList.volume;
        instance.musicSource.Play();
    }
}
