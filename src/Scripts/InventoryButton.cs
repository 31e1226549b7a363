/*
 * Shows and enables the button only while the Ink variable Inventory holds at least one item,
 * driven by the base class's observation of that variable.
 */
using Ink.Runtime;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
[RequireComponent(typeof(CanvasGroup))]
public class InventoryButton : InkVariableListener
{
	//getter
	protected override string _inkVariable
	{
		get
		{
			return "Inventory";
		}
	}

	[SerializeField] private CanvasGroup _canvasGroup;

	protected override void Evaluate(string varName, object value)
	{
		InkList items = value as InkList;
		if(items == null)
		{
			Debug.LogWarning("Observed update to " + varName + ", but could not cast it to InkList");
			return;
		}

		// An empty list hides the button and stops it from catching clicks.
		ToggleButtonActive(items.Keys.Count > 0);
	}

	void ToggleButtonActive(bool flag)
	{
		_canvasGroup.interactable = flag;
		_canvasGroup.blocksRaycasts = flag;
		_canvasGroup.alpha = flag ? 1 : 0;
	}
}
