using Ink.Runtime;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

///Automatically listens for an Ink variable, then provides variable changes to whatever derives
///from it. Only works for a single variable at a time.
public class InkVariableListener : MonoBehaviour
{
    //The ink variable we're using in Inspector
    [SerializeField] protected string InkVariable;

    //The correct way to set "ink variable" from inhert scripts. SO the _ means "the variable on this script CHILD"
    protected virtual string _inkVariable
    {
        get
        {
            return InkVariable;
        }
    }

    /// <summary>
    /// If the story isn't ready, we wait for "StoryInitialized". Otherwise we start observing now.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (StoryManager.Instance == null || StoryManager.Instance.story == null)
        {
            EventManager.StartListening("StoryInitialized", StartListening);
        }
        else
        {
            StartListening(null);
        }
    }

    /// <summary>
    /// All handlers are removed unconditionally, because we can't tell which path OnEnable took.
    /// </summary>
    private void OnDisable()
    {
        //if we needed story int EITHER case, probably means Ink's not done loaded - so there should be no need to stop listening
        if (StoryManager.Instance != null)
        {
            StoryManager.Instance.StopObservingVariable(_inkVariable, Evaluate);
        }

        EventManager.StopListening("LoadedSaveState", OnSaveStateLoaded);
        EventManager.StopListening("StoryInitialized", StartListening);
    }

    protected void StartListening(Dictionary<string, object> e)
    {
        // The observer fires only on changes, so the current value is evaluated once up front.
        Evaluate(_inkVariable, StoryManager.Instance.GetVariableState(_inkVariable));
        StoryManager.Instance.ObserveVariable(_inkVariable, Evaluate);

        // Loading a save replaces variable state without change notifications, so we re-evaluate
        // on load.
        EventManager.StartListening("LoadedSaveState", OnSaveStateLoaded);
    }

    void OnSaveStateLoaded(Dictionary<string, object> message)
    {
        Evaluate(_inkVariable, StoryManager.Instance.GetVariableState(_inkVariable));
    }

    /// <summary>
    /// Subclasses override this. The base version only warns.
    /// </summary>
    protected virtual void Evaluate(string varName, object value)
    {
        Debug.LogWarning("Tried to evaluate Ink Variable " + _inkVariable + ", but " + this.gameObject.name + "'s Ink Variable Listener hasn't implemented an override!");
    }
}
