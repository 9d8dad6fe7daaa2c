using UnityEngine;
using FirestormIDSystem;

public class CardCreateManager : MonoBehaviour
{
    /// <summary>
    /// Project-relative path to the card CSV; it is serialized and can be overridden per instance.
    /// </summary>
    [SerializeField] private string csvFilePath = "Assets/Resources/Cards/CardData.csv";
}
