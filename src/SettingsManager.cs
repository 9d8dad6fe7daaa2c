/*
 * Flips the music and sound icons between the first two sprites in audioToggleStateSprites, so
 * that list needs at least two entries.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SettingsManager : MonoBehaviour
{
    public Image musicStateImage;
    public Image soundStateImage;

    public List<Sprite> audioToggleStateSprites = new List<Sprite>();

    public void ToggleMusic()
    {
        // Any sprite other than entry 0, null included, switches to entry 0.
        musicStateImage.sprite = musicStateImage.sprite == audioToggleStateSprites[0] ? audioToggleStateSprites[1] : audioToggleStateSprites[0];
    }

    public void ToggleSound()
    {
        soundStateImage.sprite = soundStateImage.sprite == audioToggleStateSprites[0] ? audioToggleStateSprites[1] : audioToggleStateSprites[0];
    }

}
