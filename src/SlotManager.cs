/*
 * Holds per-slot settings and the list of cards in the slot, and its only behaviour turns the
 * slot's RectTransform half a turn.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlotManager : MonoBehaviour
{
    public FirestormIDSystem.BoardSlotType slotType;
    public int lane = -1; // Handle Lane specifically for Board Slot
    public float cardHeight;
    public float cardScale = 1f;

    public List<FirestormIDSystem.CardType> dropCardTypes = new List<FirestormIDSystem.CardType>(); // Determines what cards can be dropped on this slot

    public bool ownCardShowFace;
    public bool allCardShowFace;

    public int maxInSlotCard = 1;
    public List<CardManager> inSlotCards = new List<CardManager>();

    Collider coll;

    /// <summary>
    /// Sets the local z rotation to exactly 180 degrees instead of adding to the current angle, so
    /// a second call leaves the slot turned rather than undoing the first; without a RectTransform
    /// it only logs an error.
    /// </summary>
    public void FlipView()
    {
        SetRectTransform();
    }


    private void SetRectTransform()
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        
        if (rectTransform != null)
        {
            rectTransform.localRotation = Quaternion.Euler(0f, 0f, 180f);
        }
        else
        {
            Debug.LogError("SlotManager: RectTransform component not found!");
        }
    }
}
