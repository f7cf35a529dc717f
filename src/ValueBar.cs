using UnityEngine;
using MoreMountains.Tools;
using TMPro;

public class ValueBar : MonoBehaviour
{
    public float MaxValue = 500;
    public float MaxRect = 500; // pixels
    public RectTransform Filler;
    public float MinValue = 0;
    public float MinRect = 0; // pixels
    public TextMeshProUGUI text;

    // Start is called before the first frame update
    void Start()
    {

    }

    public void SetValuebar(float Value)
    {
        // Nudges the maximum to avoid dividing by zero in the ratio below.
        if (MaxValue == MinValue)
        {
            MaxValue += 0.0001f;
        }

        // Values outside the range show the bar full or empty.
        Value = Mathf.Clamp(Value, MinValue, MaxValue);
        float t = (Value - MinValue) / (MaxValue - MinValue);

        // Right inset shrinks as t grows, e.g. t 0.25 over 500 pixels gives a 375-pixel inset.
        Filler.MMSetRight((1 - t) * (MaxRect - MinRect));
    }

    // Update is called once per frame
    void Update()
    {

    }
}
