/*
 * Stores runner levels in a ScriptableObject asset and issues them positive integer IDs. Saving
 * first looks for an entry with the same ID, then, only for levels that already have an ID, an
 * entry with the same name, and otherwise appends the level with the next ID. New IDs come from a
 * counter; if that counter is found to collide with an existing entry, it is raised to the highest
 * stored ID before one more try.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class RunnerLevelsDB : ScriptableObject
{
    /// <summary>
    /// The last ID handed out. A new level receives this value plus one, and IDs of 0 or below
    /// count as never saved.
    /// </summary>
    [SerializeField] private int latestDBID;
    [SerializeField] public List<RunnerLevelData> levels;

    /// <summary>
    /// Lookups run in a fixed order: ID first, then name, then append. A level from SaveLevelAsNew
    /// carries ID -1, so it skips both overwrite paths.
    /// </summary>
    public void Savelevel(RunnerLevelData levelIn)
    {
        int index = GetlevelIndexByID(levelIn.databaseID);
        
        // If we find a level with that ID, overwrite it with the new one!
        if (index >= 0)
        {
            levels[index] = new RunnerLevelData(levelIn);
            Debug.Log($"This level({levelIn.databaseID}) is recognized by level DB and has been updated");
            return;
        }
        
        // If we find a level with that name but a different ID, overwrite that one instead!
        if (levelIn.databaseID > 0 && GetlevelIndexByName(levelIn.name) >= 0)
        {
            index = GetlevelIndexByName(levelIn.name);
            levels[index] = new RunnerLevelData(levelIn);
            Debug.Log($"Found level in DB with the same name({levelIn.name}) and has been overwritten");
            return;
        }

        AddNewlevel(levelIn);
        index = levels.Count - 1;
    }

    /// <summary>
    /// Writes the new ID into levelIn itself, which lets the caller keep it. For example, with the
    /// counter at 4 and stored IDs 5 and 7, ID 5 is taken, the repair raises the counter to 7, and
    /// the level gets ID 8.
    /// </summary>
    public bool AddNewlevel(RunnerLevelData levelIn)
    {
        latestDBID++;
        
        if (GetlevelByID(latestDBID) == null)
        {
            levelIn.databaseID = latestDBID;
            levels.Add(new RunnerLevelData(levelIn));
            Debug.Log($"level added to DB with id {levelIn.databaseID}");
            return true;
        }
        else
        {
            Debug.LogWarning("A level with that ID already exists! Attempting to repair latestDBID");
            RepairLatestDBID();
            
            latestDBID++;
            
            if (GetlevelByID(latestDBID) == null)
            {
                levelIn.databaseID = latestDBID;
                levels.Add(new RunnerLevelData(levelIn));
                Debug.Log($"level added to DB with id {levelIn.databaseID}");
                return true;
            }
            else
            {
                Debug.LogError("Failed to add level to the database");
                return false;
            }
        }
    }

    /// <summary>
    /// Returns null for IDs of 0 or below. Otherwise it returns the first entry with a matching ID,
    /// or null if none matches.
    /// </summary>
    public RunnerLevelData GetlevelByID(int id)
    {
        if (id <= 0)
        {
            return null;
        }
        
        foreach (RunnerLevelData lvl in levels)
        {
            if (lvl.databaseID == id)
            {
                return lvl;
            }
        }

        return null;
    }

    public int GetlevelIndexByName(string name)
    {
        if (levels.Count < 1)
        {
            return -1;
        }
        
        for (int i = 0; i < levels.Count; i++)
        {
            if (levels[i].name == name)
            {
                return i;
            }
        }

        return -1;
    }
    
    public int GetlevelIndexByID(int id)
    {
        if (id <= 0 || levels.Count < 1)
        {
            return -1;
        }

        for (int i = 0; i < levels.Count; i++)
        {
            if (levels[i].databaseID == id)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Only ever raises the counter to the highest stored ID and never lowers it.
    /// </summary>
    private void RepairLatestDBID()
    {
        foreach (RunnerLevelData lvl in levels)
        {
            if(lvl.databaseID > latestDBID)
                latestDBID = lvl.databaseID;
        }

    }
}
