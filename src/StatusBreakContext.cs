/*
 * Component that records which status was broken; abilities read it from their context object.
 */
using UnityEngine;

public class StatusBreakContext : MonoBehaviour
{
    public FirestormIDSystem.CardStatus brokenStatus;
}
