using Ink.Runtime;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

///Use this as the InkVariableListener for any objects that need to respond to boolean/true false behavior
///If you don't need a bool response, just inherit from InkVariableListener directly
public class InkVariableListenerBoolean : InkVariableListener
{
    public UnityEvent OnTrue;
    public UnityEvent OnFalse;

    protected override void Evaluate(string varName, object value)
    {
        // value must be a boxed bool. Null or any other type throws on the cast.
        if((bool)value)
        {
            // The checks guard against events that were never assigned.
            if(OnTrue != null)
            {
                OnTrue.Invoke();
            }
        }
        else
        {
            if (OnFalse != null)
            {
                OnFalse.Invoke();
            }
        }
    }
}
