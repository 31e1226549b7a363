/*
 * Builds a name-keyed table of InventoryItem assets loaded through Addressables with the
 * "InventoryItem" key, exposed through a scene singleton. The load is asynchronous, so GetItem
 * returns null for every name until it completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class InventoryDB : MonoBehaviour
{
	[SerializeField]
	private Dictionary<string, InventoryItem> _itemsDB;
	private static InventoryDB _instance;

	public static InventoryDB Instance
	{
		get { return _instance; }
	}

	private AsyncOperationHandle<IList<InventoryItem>> loadWithSingleKeyHandle;

	private void Awake()
	{
		_instance = this;
		_itemsDB = new Dictionary<string, InventoryItem>();
	}

	void Start()
	{
		Addressables.LoadAssetsAsync<InventoryItem>("InventoryItem", null).Completed += (objects) =>
		{
			foreach (var inventoryItem in objects.Result)
			{
				// Dictionary.Add throws if two assets share a NameSafe value.
				_itemsDB.Add(inventoryItem.NameSafe, inventoryItem);
			}
		};
	}

	public InventoryItem GetItem(string name)
	{
		if (_itemsDB.ContainsKey(name))
		{
			return _itemsDB[name];
		}
		return null;
	}
}
