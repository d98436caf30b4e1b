// Stand-in for Unity's UI (Graphic, Text, Image, Button) and UnityEngine.Events (UnityEvent):
// state only, nothing is drawn; a Button's onClick runs when the host clicks it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke()
        {
            foreach (var call in calls.ToArray())
                call();
        }
    }
}

namespace UnityEngine.Sprites
{
    // Only the namespace is used by the scripts.
    internal static class DataUtility { }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();

        public Image image => GetComponent<Image>();

        // A copy starts with no listeners of its own.
        internal override void Cloned()
        {
            base.Cloned();
            onClick = new UnityEvent();
        }
    }
}
