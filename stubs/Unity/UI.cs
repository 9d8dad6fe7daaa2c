// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events), TextMeshPro, DOTween and
// NaughtyAttributes: the members the game uses, keeping their state; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            // As in Unity, a listener that throws is logged and the others still run.
            foreach (UnityAction call in listeners.ToArray())
            {
                try
                {
                    call();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEngine.Events.UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        public string text = "";
    }
}

namespace DG.Tweening
{
    public class Tweener
    {
    }

    public static class ShortcutExtensions
    {
        // The punch ends where it started, so only the call is kept.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration) => new Tweener();
    }
}

namespace NaughtyAttributes
{
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string text = null) { }
    }

    public class ShowAssetPreviewAttribute : Attribute
    {
        public ShowAssetPreviewAttribute(int width = 64, int height = 64) { }
    }
}
