/*
 * An ID asset that adds an icon, drawn as a 64 by 64 preview in the inspector.
 */
using UnityEngine;
using FirestormIDSystem;
using NaughtyAttributes;
using TMPro;

[CreateAssetMenu(fileName = "New CarID", menuName = "FS_Assets/IDs/ItemID")]
public class ItemID : IDCore
{
    [ShowAssetPreview(64, 64)]
    public Sprite icon;
}
