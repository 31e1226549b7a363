using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generic static event manager for messaging based communication between objects.
/// Uses dictionaries of [string -> System.Action message] for communication.
/// </summary>
public class EventManager : MonoBehaviour
{
    // Callbacks use a dictionary with a payload
    private Dictionary<string, Action<Dictionary<string, object>>> eventDictionary;

    private static EventManager _instance;
    public static EventManager Instance
    {
        get
        {
            // Lazy lookup: the first access finds the EventManager in the scene, creates its
            // dictionary and keeps it across scene loads. Later accesses return the cached
            // instance.
            if (!_instance)
            {
                // For some reason this line can't be done in the Awake() function, which is usually standard
                _instance = FindObjectOfType(typeof(EventManager)) as EventManager;

                // With no EventManager in the scene, this logs an error and returns null, so
                // callers that dereference Instance will throw.
                if (!_instance)
                {
                    Debug.LogError("There needs to be one active " + nameof(EventManager) + " script on a GameObject in your scene.");
                }
                else
                {
                    _instance.Init();
                    DontDestroyOnLoad(_instance);
                }
            }

            return _instance;
        }
    }

    private void Init()
    {
        if (eventDictionary == null)
        {
            eventDictionary = new Dictionary<string, Action<Dictionary<string, object>>>();
        }
    }

    /// <summary>
    /// Call this function from child scripts to start listening to an event with a given message payload.
    /// </summary>
    /// <param name="eventName">Name of the event to listen to</param>
    /// <param name="listener">The function to call whenever the event is called</param>
    public static void StartListening(string eventName, Action<Dictionary<string, object>> listener)
    {
        if (Instance.eventDictionary.TryGetValue(eventName, out var thisEvent))
        {
            // Delegates are immutable, so the combined delegate has to be written back under the
            // key.
            thisEvent += listener;
            Instance.eventDictionary[eventName] = thisEvent;
        }
        else
        {
            thisEvent += listener;
            Instance.eventDictionary.Add(eventName, thisEvent);
        }
    }

    /// <summary>
    /// Call this function from child scripts to stop listening to an event.
    /// </summary>
    /// <param name="eventName">Name of the event stop listening to</param>
    /// <param name="listener">The function to call whenever the event is called</param>
    public static void StopListening(string eventName, Action<Dictionary<string, object>> listener)
    {
        // This checks the field instead of Instance so that unsubscribing during teardown never
        // starts a scene search or logs the missing-manager error.
        if (_instance == null)
        {
            return;
        }

        if (Instance.eventDictionary.TryGetValue(eventName, out var thisEvent))
        {
            // Removing the last listener leaves a null value under the key. The entry itself
            // stays.
            thisEvent -= listener;
            Instance.eventDictionary[eventName] = thisEvent;
        }
    }

    /// <summary>
    /// Call to trigger the event and run all listening callback functions.
    /// </summary>
    /// <param name="eventName">Name of the event to trigger</param>
    /// <param name="message">The message payload to send with the event</param>
    public static void TriggerEvent(string eventName, Dictionary<string, object> message)
    {
        Action<Dictionary<string, object>> thisEvent = null;

        if (Instance.eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            // A key whose listeners were all removed holds null. An unknown event name does
            // nothing.
            thisEvent?.Invoke(message);
        }
    }
}
