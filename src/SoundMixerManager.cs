/*
 * Maps three slider values to exposed AudioMixer parameters in decibels, and stores each value in
 * PlayerPrefs under the same key as its parameter. Start loads the saved values through the
 * setters, defaulting to 0.75, then moves the sliders to match.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class SoundMixerManager : MonoBehaviour
{
    [SerializeField] private AudioMixer audioMixer;

    [SerializeField] private float masterVolume;
    [SerializeField] private float musicVolume;
    [SerializeField] private float sfxVolume;

    [SerializeField] private Slider masterVolumeSlider;
    [SerializeField] private Slider musicVolumeSlider;
    [SerializeField] private Slider sfxVolumeSlider;

    public void SetMasterVolume(float volume) 
    {
        // Linear volume becomes decibels as 20 times log10(v): 1 gives 0 dB, 0.75 about -2.5 dB
        // and 0.1 gives -20 dB.
        audioMixer.SetFloat("MasterVolume", Mathf.Log10(volume) * 20);
        masterVolume = volume;
        PlayerPrefs.SetFloat("MasterVolume", masterVolume);
    }

    public void SetMusicVolume(float volume)
    {
        audioMixer.SetFloat("MusicVolume", Mathf.Log10(volume) * 20);
        musicVolume = volume;
        PlayerPrefs.SetFloat("MusicVolume", musicVolume);
    }

    public void SetSFXVolume(float volume) 
    {
        audioMixer.SetFloat("SFXVolume", Mathf.Log10(volume) * 20);
        sfxVolume = volume;
        PlayerPrefs.SetFloat("SFXVolume", sfxVolume);
    }

    private void Start()
    {
        LoadVolume();
    }

    private void LoadVolume()
    {
        SetMasterVolume(PlayerPrefs.GetFloat("MasterVolume", 0.75f));
        SetMusicVolume(PlayerPrefs.GetFloat("MusicVolume", 0.75f));
        SetSFXVolume(PlayerPrefs.GetFloat("SFXVolume", 0.75f));

        // The sliders are set after all three setters, from the stored fields, so the UI shows the
        // loaded values.
        masterVolumeSlider.value = masterVolume;
        musicVolumeSlider.value = musicVolume;
        sfxVolumeSlider.value = sfxVolume;
    }

    public void SaveVolume()
    {
        PlayerPrefs.SetFloat("MasterVolume", masterVolume);
        PlayerPrefs.SetFloat("MusicVolume", musicVolume);
        PlayerPrefs.SetFloat("SFXVolume", sfxVolume);
    }
}
