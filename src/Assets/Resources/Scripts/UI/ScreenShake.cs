/*
 * Jitters this transform around its starting local position with an intensity that decays each
 * frame and that Shake or an inspector-named event adds to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class ScreenShake : MonoBehaviour
{
    private Vector3 originPosition;

    public float shake_decay;
    public float shake_intensity;
    
    [SerializeField]
    private bool is2D;

    [SerializeField]
    private string EventToListenTo;

    private void Start()
    {
        originPosition = transform.localPosition;
    }

    private void OnEnable()
    {
        if (!string.IsNullOrEmpty(EventToListenTo)) EventManager.StartListening(EventToListenTo, OnShakeEvent);
    }

    private void OnDisable()
    {
        if (!string.IsNullOrEmpty(EventToListenTo)) EventManager.StopListening(EventToListenTo, OnShakeEvent);
    }

    void Update()
    {
        if (shake_intensity > 0 && Time.timeScale > 0f)
        {
            // The offset is a random point in a sphere of radius intensity × 0.25: at the 1.8 cap,
            // up to 0.45 units.
            var position = originPosition + Random.insideUnitSphere * (shake_intensity * 0.25f);
                
            if (is2D)
            {
                position.z = originPosition.z;
            }
                
            transform.localPosition = position;
            
            // Linear decay: a decay of 2 brings 1.8 to zero in 0.9 s; while timeScale is 0 the
            // position snaps back instead.
            shake_intensity -= shake_decay * Time.deltaTime;
        }
        else
        {
            if (transform.localPosition != originPosition)
            {
                transform.localPosition = originPosition;
            }
        }
    }

    public void Shake(float intensity)
    {
        // Repeated shakes stack, but the total is clamped between 0 and about 1.8.
        shake_intensity = Mathf.Clamp(shake_intensity + intensity, 0f, 1.8000001f);
    }

    private void OnShakeEvent(Dictionary<string, object> message)
    {
        if (message.ContainsKey("decay"))
        {
            // The values must be boxed floats; the unboxing cast fails for other numeric types.
            shake_decay = (float) message["decay"];
        }
        
        if (message.ContainsKey("intensity"))
        {
            Shake((float) message["intensity"]);
        }
    }
}
