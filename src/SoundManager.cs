/*
 * A persistent sound-effect player that finds the clip for a tag and plays it on the first pooled
 * source that is not already playing.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;

    public enum SoundTag
    {
        ButtonPress,
        ScoreIncrement,
        GameOver,
        NewHighScore,
        Jump,
        ItemPurchase,
        ItemLock,
        WinSound,
        LoseSound,
        ScreenTransition
    }

    [System.Serializable]
    public class SoundClass
    {
        public SoundTag tag;
        public AudioClip clip;
        [Range(0f, 1f)] public float maxVolume;
    }
    public List<SoundClass> allSounds = new List<SoundClass>();

    public List<AudioSource> soundSources = new List<AudioSource>();

    void Awake()
    {
        if (SoundManager.instance == null)
        {
            DontDestroyOnLoad(this.gameObject);
            SoundManager.instance = this;
        }
        else
        {
            if (SoundManager.instance != this)
            {
                Destroy(this.gameObject);
            }
        }
    }

    public void PlaySoundEffect(SoundTag tag)
    {
        SoundClass curSound = allSounds.Find(x => x.tag == tag);
        // If the tag has no entry or every source is busy, the effect is dropped and nothing
        // already playing is cut off; with duplicate tags the first entry is used.
        AudioSource curSource = soundSources.Find(x => !x.isPlaying);

        if (curSound != null && curSource != null)
        {
            curSource.volume = curSound.maxVolume;
            curSource.clip = curSound.clip;
            curSource.Play();
        }
    }
}
