/*
 * Keeps one persistent music player that crossfades between audio sources, each with its own
 * volume ceiling. A switch fades the current source to zero over two seconds, moves
 * curMusicSourceIndex, and fades the new source up to its maxVolume. Every fade goes through
 * FadeMusicSource, which keeps a per-source count so that a newer fade on a source ends the older
 * one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

public class MusicManager : MonoBehaviour
{
    /// <summary>
    /// The first instance to awake keeps itself across scene loads, and any later copy destroys its
    /// own object.
    /// </summary>
    public static MusicManager instance;

    public enum MusicID
    {
        MainMenuAmbience,
        Boss_1,
        Boss_2,
        Boss_3
    }

    [System.Serializable]
    public class MusicSource
    {
        public MusicID ID;
        public AudioSource source;
        [Range(0f, 1f)] public float maxVolume;
    }
    public List<MusicSource> musicSources = new List<MusicSource>();
    public int curMusicSourceIndex;
    // Counts the fades started on each source; a fade stops once a newer one starts on its source.
    private Dictionary<AudioSource, int> fadeCounts = new Dictionary<AudioSource, int>();

    void Awake() 
    {
        if (MusicManager.instance == null)
        {
            DontDestroyOnLoad(this.gameObject);
            MusicManager.instance = this;
        }
        else
        {
            if (MusicManager.instance != this)
            {
                Destroy(this.gameObject);
            }
        }
    }

    // Start is called before the first frame update
    void Start() 
    {
        
    }

    [Button ("Shift Music Source")]
    public void ShiftMusicSource()
    {
        StartCoroutine(FadeMusicSource(musicSources[curMusicSourceIndex].source, 0, 2));
        curMusicSourceIndex++;
        // Wraps past the last source; with three sources, index 2 moves to 0.
        curMusicSourceIndex %= musicSources.Count;
        StartCoroutine(FadeMusicSource(musicSources[curMusicSourceIndex].source, musicSources[curMusicSourceIndex].maxVolume, 2));
    }

    public void PlaySpecificMusicSource(MusicID ID)
    {
        StartCoroutine(FadeMusicSource(musicSources[curMusicSourceIndex].source, 0, 2));
        curMusicSourceIndex = musicSources.FindIndex(x=> x.ID == ID);
        curMusicSourceIndex %= musicSources.Count;
        StartCoroutine(FadeMusicSource(musicSources[curMusicSourceIndex].source, musicSources[curMusicSourceIndex].maxVolume, 2));
    }

    public void PlaySpecificMusicSource(int index)
    {
        StartCoroutine(FadeMusicSource(musicSources[curMusicSourceIndex].source, 0, 2));
        curMusicSourceIndex = index;
        // For a non-negative index the modulo keeps it in range; with four sources, index 5 plays
        // source 1.
        curMusicSourceIndex %= musicSources.Count;
        StartCoroutine(FadeMusicSource(musicSources[curMusicSourceIndex].source, musicSources[curMusicSourceIndex].maxVolume, 2));
    }

    private IEnumerator FadeMusicSource(AudioSource source, float targetVolume, float duration)
    {
        float elapsed = 0;
        float startVolume = source.volume;
        // A source with no entry starts at zero; this fade takes the incremented count, and each
        // loop step stops once a newer fade on the same source raises it.
        fadeCounts.TryGetValue(source, out int fade);
        fadeCounts[source] = ++fade;

        if (targetVolume > 0 && !source.isPlaying)
        {
            source.Play();
        }

        // Lerp goes from the volume at the start and clamps at the end, so the fade always takes
        // about duration seconds; going from 0.8 to 0 over 2 seconds gives 0.4 after one second.
        if (source.volume < targetVolume)
        {
            while (source.volume < targetVolume && fadeCounts[source] == fade)
            {
                elapsed += Time.deltaTime;
                source.volume = Mathf.Lerp(startVolume, targetVolume, elapsed / duration);
                yield return null;
            }
        }
        else if (source.volume > targetVolume)
        {
            while (source.volume > targetVolume && fadeCounts[source] == fade)
            {
                elapsed += Time.deltaTime;
                source.volume = Mathf.Lerp(startVolume, targetVolume, elapsed / duration);
                yield return null;
            }
        }

        // Stops the source only if no newer fade has started on it, so a fade back up that began
        // meanwhile keeps playing.
        if (targetVolume == 0 && fadeCounts[source] == fade)
        {
            source.Stop();
        }

        yield return null;
    }

    public void ReduceMusicVolume(float perc)
    {
        // Scales the current ceiling; a perc of 0.5 on a ceiling of 0.6 fades toward 0.3, and a
        // perc of 0 also stops the source.
        StartCoroutine(FadeMusicSource(musicSources[curMusicSourceIndex].source, musicSources[curMusicSourceIndex].maxVolume * perc, 2));
    }

    public void CheckMusicFlag()
    {
        // Ends every fade this component is running, then fades the current source back to its
        // full ceiling.
        StopAllCoroutines();
        StartCoroutine(FadeMusicSource(musicSources[curMusicSourceIndex].source, musicSources[curMusicSourceIndex].maxVolume, 2));
    }
}
