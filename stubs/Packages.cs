// Stand-ins for the Unity packages the scripts use: TextMesh Pro (TMPro), Unity UI (Image), Feel
// (MoreMountains.Feedbacks' MMF_Player, MoreMountains.Tools' MMTimeManager and MMSetRight), Visual Scripting's
// AddComponent on a Component, and the render pipeline's namespace, of which the scripts use nothing.
using System;
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }
}

namespace UnityEngine.Rendering { }

namespace MoreMountains.Feedbacks
{
    /// <summary>Stands in for a player of sound and screen effects: each call writes one line.</summary>
    public class MMF_Player : MonoBehaviour
    {
        public void PlayFeedbacks() => Console.WriteLine($"[feedback] {name}: play");
        public void StopFeedbacks() => Console.WriteLine($"[feedback] {name}: stop");
    }
}

namespace MoreMountains.Tools
{
    public class MMTimeManager : MonoBehaviour
    {
        public static MMTimeManager Instance;
        public float CurrentTimeScale => Time.timeScale;

        void Awake() => Instance = this;

        public void SetTimeScaleTo(float timeScale) => Time.timeScale = timeScale;
    }

    public static class RectTransformExtensions
    {
        /// <summary>Sets the right inset.</summary>
        public static void MMSetRight(this RectTransform rectTransform, float right) => rectTransform.offsetMax = new Vector2(-right, rectTransform.offsetMax.y);
    }
}

namespace Unity.VisualScripting
{
    public static class ComponentExtensions
    {
        public static T AddComponent<T>(this Component component) where T : Component, new() => component.gameObject.AddComponent<T>();
    }
}
