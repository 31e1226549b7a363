/*
 * Spawns Prefab as a child of Parent when InstantiatePrefab is called, and logs an error without
 * spawning if either reference is unset.
 */
using UnityEngine;
using UnityEngine.Events;

public class InstantiatePrefabAt : MonoBehaviour
{
	[SerializeField] private GameObject Prefab;
	[SerializeField] private Transform Parent;

    public void InstantiatePrefab()
	{
		if(Parent == null || Prefab == null)
		{
			Debug.LogError(gameObject.name + " tried to instantiate prefab:" + (Prefab != null ? Prefab.name : "null") + " under parent:" + transform.name + " but failed");
			return;
		}

		Instantiate(Prefab, Parent);
	}
}
