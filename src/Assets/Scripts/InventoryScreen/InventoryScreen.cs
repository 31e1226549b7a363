/*
 * Shows a modal inventory panel built from the Ink story's "Inventory" list variable. Each Open
 * destroys and rebuilds the thumbnails, pads the grid to eight and selects the first. When a
 * callback is given, it wires a button that writes the selected key back into Ink as
 * INVENTORY_SELECTED_ITEM. Opening and closing broadcast ScreenOverlayUpdate, which GameManager
 * turns into its overlay and pause flags. A tutorial flag set by DoInventoryTutorial makes Close
 * continue the story; QuitToTitle clears that flag.
 */
using System;
using System.Collections.Generic;
using Ink.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryScreen : MonoBehaviour
{
	private static InventoryScreen _instance;

	[Header("UI Elements")]
	[SerializeField] private TextMeshProUGUI nameText;
	[SerializeField] private TextMeshProUGUI descriptionText;
	[SerializeField] private Button showItemButton;
	[SerializeField] private Image itemCloseup;
	[SerializeField] private GameObject closeButton;

	[Header("Zoom View")]
	[SerializeField] private Button zoomButton;
	[SerializeField] private GameObject zoomTutorialPing;
	[SerializeField] private GameObject zoomRoot;
	[SerializeField] private GameObject zoomBacking;
	[SerializeField] private Image zoomView;

	[Header("Layout")]
	[SerializeField] private GridLayoutGroup itemsLayout;
	[SerializeField] private InventoryItemThumbnailView itemTemplate;

	private List<InventoryItemThumbnailView> currentItems;
	private InventoryItemThumbnailView selectedItem;

	private bool inventoryTutorial;

	public static InventoryScreen Instance
	{
		get { return _instance; }
	}

	private void Awake()
	{
		_instance = this;
		// Subscribing in Awake and removing the listener in OnDestroy keeps the reset registered
		// while the panel sits inactive.
		EventManager.StartListening("QuitToTitle", ResetState);
	}

	void Start()
	{
		// Awake has already set Instance, so the panel can start hidden and still be reached.
		gameObject.SetActive(false);
	}

	private void OnDestroy()
	{
		EventManager.StopListening("QuitToTitle", ResetState);
	}

	private void ResetState(Dictionary<string, object> message)
	{
		inventoryTutorial = false;

	}

	public void OnClickInventoryButton()
	{
		// Clicks are ignored while the panel is open, so an open panel is never rebuilt under the
		// player.
		if (gameObject.activeSelf == false)
		{
			Open();
		}
	}

	public void OnClickZoom()
	{
		zoomRoot.SetActive(true);
	}

	public void OnCloseZoom()
	{
		zoomRoot.SetActive(false);

		// Zoom tutorial stuff
		zoomTutorialPing.SetActive(false);
	}

	

	public void Open(bool allowClose = true, Action action = null)
	{
		// Trigger event to update overlay status
		EventManager.TriggerEvent("ScreenOverlayUpdate", new Dictionary<string, object>
				{
					{ "isScreenActive", true }
				});

		gameObject.SetActive(true);

		// Disable close button if necessary e.g. in a tutorial
		closeButton.SetActive(allowClose);
		zoomTutorialPing.SetActive(inventoryTutorial);

		// Generates a list of items that can be selected through the inventory
		if (currentItems != null && currentItems.Count > 0)
		{
			foreach (var item in currentItems)
			{
				Destroy(item.gameObject);
			}
		}
		currentItems = new List<InventoryItemThumbnailView>();

		foreach (var item in ((InkList)StoryManager.Instance.story.variablesState["Inventory"]))
		{
			// itemName is the Ink item's name without its list prefix. It is used both as the
			// database key and as the value written back to Ink.
			var itemString = item.Key.itemName.ToString();
			currentItems.Add(CreateThumbnail(itemString));
		}
			
		// Fill the rest with blank thumbnails
		if (currentItems.Count < 8)
		{
			// Example: three owned items add five blank thumbnails to make eight; ten items add
			// none and show ten.
			for (int i = currentItems.Count; i < 8; i++)
			{
				currentItems.Add(CreateThumbnail(""));
			}
		}

		// Disable the template
		itemTemplate.gameObject.SetActive(false);

		// Default to the first item
		if (currentItems.Count > 0)
		{
			SelectItem(currentItems[0]);
		}

		// Listeners from earlier Open calls are cleared so they don't pile up on the reused
		// button.
		showItemButton.onClick.RemoveAllListeners();
		showItemButton.gameObject.SetActive(action != null);

		if (action != null)
		{
			showItemButton.onClick.AddListener(() =>
			{
				StoryManager.Instance.story.variablesState["INVENTORY_SELECTED_ITEM"] = selectedItem.ItemKey;

				action();
				DialogView.Instance.ToggleClickInput(true);
				// The button hides the panel itself instead of calling Close, so InventoryClosed
				// is not sent and the tutorial continuation does not run on this path.
				gameObject.SetActive(false);

				EventManager.TriggerEvent("ScreenOverlayUpdate", new Dictionary<string, object>
				{
					{ "isScreenActive", false }
				});

			});
		}

		EventManager.TriggerEvent("InventoryOpened", null);
	}

	private InventoryItemThumbnailView CreateThumbnail(string itemKey)
	{
		var newData = InventoryDB.Instance.GetItem(itemKey);

		var newThumbnail = Instantiate(itemTemplate, itemsLayout.transform);
		newThumbnail.gameObject.SetActive(true);
		// The lambda captures this thumbnail, so each click selects the thumbnail that was
		// clicked.
		newThumbnail.Init(newData, itemKey, () => { SelectItem(newThumbnail); });

		return newThumbnail;
	}

	public void Close()
	{
		EventManager.TriggerEvent("ScreenOverlayUpdate", new Dictionary<string, object>
				{
					{ "isScreenActive", false }
				});

		EventManager.TriggerEvent("InventoryClosed", null);

		// This is for inventory tutorial - allows us to progress story when it has been closed
		if (inventoryTutorial)
		{
			// The flag is cleared before Continue so the tutorial continuation runs only once.
			inventoryTutorial = false;
			StoryManager.Instance.Continue();
		}

		gameObject.SetActive(false);
	}

	public void DoInventoryTutorial()
	{
		inventoryTutorial = true;
	}

	private void SelectItem(InventoryItemThumbnailView item)
	{
		selectedItem = item;

		nameText.text = item.ItemData.Name;
		descriptionText.text = item.ItemData.Description;

		// Determine if we have a zoom override
		if (item.ItemData.ZoomCloseupOverride != null)
		{
			// With an override, the closeup keeps the thumbnail closeup while the zoom view shows
			// the override. The zoom backing is sized to the override sprite's rect in pixels.
			itemCloseup.sprite = item.ItemData.ThumbnailCloseup;
			zoomView.sprite = item.ItemData.ZoomCloseupOverride;

			Rect overrideRect = item.ItemData.ZoomCloseupOverride.rect;
			zoomBacking.GetComponent<RectTransform>().sizeDelta = new Vector2(overrideRect.width, overrideRect.height);
		}
		else
		{
			itemCloseup.sprite = zoomView.sprite = item.ItemData.ThumbnailCloseup;

			// Default size for sprites
			zoomBacking.GetComponent<RectTransform>().sizeDelta = new Vector2(800, 800);
		}
		foreach (var thumbnail in currentItems)
		{
			// Exactly the chosen thumbnail is marked selected, and every other one is cleared.
			thumbnail.SetSelected(thumbnail == item);
		}
	}
}
