/*
 * Watches the Ink variable named Inventory. It raises OnTrue when that list contains the item
 * named in doesInventoryContain, and OnFalse otherwise.
 */
using UnityEngine;
using Ink.Runtime;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

public class InventoryListener : InkVariableListener
{
    [SerializeField]
    private string doesInventoryContain = "";

    public UnityEvent OnTrue;
    public UnityEvent OnFalse;

    protected override string _inkVariable => "Inventory";

    protected override void Evaluate(string varName, object value)
    {
        // A value that is not an InkList only logs a warning, and neither event fires for it.
        if (value is not InkList newInventory)
        {
            Debug.LogWarning("Observed update to " + varName + ", but could not cast it to InkList");
            return;
        }

        if (newInventory.ContainsItemNamed(doesInventoryContain))
        {
            OnTrue?.Invoke();
        }
        else
        {
            OnFalse?.Invoke();
        }
    }
}
