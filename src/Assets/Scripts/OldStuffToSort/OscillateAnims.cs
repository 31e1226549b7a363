/*
 * Holds three small per-frame animators. One blinks a Graphic's alpha between fully opaque and
 * fully transparent; the other two add a sine wave to the local position or local scale captured
 * in Awake. In both oscillators, sinOffset shifts every axis by the same time.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class ConstantFlickerSprite : MonoBehaviour
{
    [SerializeField]
    private float switchRate;

    float lastSwitchTime;
    private Graphic _renderer;
    
    private void OnEnable()
    {
        _renderer = GetComponent<Graphic>();
        // Forcing alpha 1 here makes each enable start visible and restarts the switch timer.
        SwitchColor(1f);
    }

    private void Update()
    {
        if (Time.time - lastSwitchTime >= switchRate)
        {
            SwitchColor();
        }
    }

    private void SwitchColor(float forceAlpha = -1f)
    {
        var newColor = _renderer.color;
        // Any alpha not approximately 0 flips to 0, so a half-faded 0.5 goes straight to
        // transparent.
        newColor.a = Mathf.Approximately(newColor.a, 0f) ? 1f : 0f;
        if (forceAlpha >= 0f)
        {
            newColor.a = forceAlpha;
        }
        _renderer.color = newColor;
        lastSwitchTime = Time.time;
    }
}

public class OscillateLocalPosition : MonoBehaviour
{
    [SerializeField]
    private Vector2 range;

    [SerializeField]
    private Vector2 speed;

    [SerializeField]
    private float sinOffset;

    private Vector3 _initialPos;

    private void Awake()
    {
        _initialPos = transform.localPosition;
    }

    private void Update()
    {
        // Each axis swings between -range and +range around the start position. With speed 2, a
        // full cycle takes π seconds, about 3.14.
        var result = new Vector2(Mathf.Sin(speed.x * (Time.time + sinOffset)) * range.x,
            Mathf.Sin(speed.y * (Time.time + sinOffset)) * range.y);
        transform.localPosition = _initialPos + (Vector3)result;
    }
}

public class OscillateScale : MonoBehaviour
{
    [SerializeField]
    private Vector3 range;

    [SerializeField]
    private Vector3 speed;
    
    [SerializeField]
    private float sinOffset;

    private Vector3 _initialScale;

    private void Awake()
    {
        _initialScale = transform.localScale;
    }

    private void Update()
    {
        var result = new Vector3(
            Mathf.Sin(speed.x * (Time.time + sinOffset)) * range.x,
            Mathf.Sin(speed.y * (Time.time + sinOffset)) * range.y,
            Mathf.Sin(speed.z * (Time.time + sinOffset)) * range.z
        );
        
        // With a start scale of 1 and a range of 0.1, the scale moves between 0.9 and 1.1.
        transform.localScale = _initialScale + result;
    }
}
