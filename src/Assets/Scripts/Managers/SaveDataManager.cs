/*
 * Runs the save/load menu over a fixed set of three save slots kept in one binary file under the
 * persistent data path. Opening events fill the menu with one view per slot, and each view is
 * given either a save action or a load action. Saving takes a snapshot of the story, stage, game,
 * audio and dialog states, then rewrites the whole slot list. Loading feeds a slot back into the
 * same managers and closes the menu. Open and Close tell the pause menu whether a child screen is
 * showing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SaveDataManager : MonoBehaviour
{
    [SerializeField] private SaveFileView saveFileTemplate;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI descriptionText;

    // Singleton
    private static SaveDataManager _instance;
    public static SaveDataManager Instance => _instance;
    /// <summary>
    /// Shared by every read and write, and built in Awake with a custom binder, so reads and writes
    /// must not run before Awake.
    /// </summary>
    private static BinaryFormatter converter; 
    private static FileStream dataStream;
    
    void Awake()
    {
        if (_instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            _instance = this;
        }
        
        // This runs even when a duplicate instance is being destroyed, so the shared formatter is
        // replaced with an equivalent one.
        converter = new BinaryFormatter { Binder = new SaveDataBinder() };
    }
    
    private void Start() 
    {
        EventManager.StartListening("OpenSaveMenu", OnOpenSaveMenu);
        EventManager.StartListening("OpenLoadMenu", OnOpenLoadMenu);
        
        // The menu starts hidden, and the listeners registered above stay subscribed while it is
        // inactive.
        gameObject.SetActive(false);
    }

    private void OnOpenSaveMenu(Dictionary<string, object> message)
    {
        Open();
        DisplaySaveFiles();

        titleText.text = "SALVA";
        descriptionText.text = "Seleziona il file da sovrascrivere";
    }

    private void OnOpenLoadMenu(Dictionary<string, object> message) 
    {
        Open();
        // In load mode each slot gets its load action, which stays null for empty slots.
        DisplaySaveFiles(true);

        titleText.text = "CARICA";
        descriptionText.text = "Seleziona il file da caricare";
    }
    
    public void OnclickToggleMenuButton()
    {       
        if (gameObject.activeSelf)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    private void Open() 
    {           
        string messageName = "PauseMenuChildUpdated";
        var message = new Dictionary<string, object>();

        message.Add("isScreenActive", true);
        
        EventManager.TriggerEvent(messageName, message); 
        
        gameObject.SetActive(true);
    }
    
    private void Close()
    {
        ClearSaveFileViews();
        
        gameObject.SetActive(false);
        
        string messageName = "PauseMenuChildUpdated";
        var message = new Dictionary<string, object>();
        
        message.Add("isScreenActive", false);
        
        EventManager.TriggerEvent(messageName, message); 
    }

    private void DisplaySaveFiles(bool isLoadMenu = false)
    {
        ClearSaveFileViews();

        List<SaveData> files = ReadSaveDataFromFile();

        for (var i = 0; i < files.Count; i++)
        {
            // The for-loop variable is a single variable shared by every iteration, so the lambdas
            // capture this per-iteration copy instead. Without it, every slot's action would use
            // the final count.
            int index = i;
            SaveFileView fileView = Instantiate(saveFileTemplate, saveFileTemplate.transform.parent);
            fileView.gameObject.SetActive(true);
            
            UnityEngine.Events.UnityAction saveAction = () =>
            {                
                // The slot is replaced in the shared list, and then all three slots are written
                // back together. The file always holds the full list, not just this one slot.
                files[index] = CreateSaveState();
                
                WriteSaveDataToFile(files);
                
                fileView.UpdateInfoText(files[index]);
            };
            
            UnityEngine.Events.UnityAction loadAction = null;

            // A slot counts as loadable only when it has story state. A slot filled by the default
            // constructor has none.
            if (!string.IsNullOrEmpty(files[i].StoryState))
            {
                loadAction = () => {
                    LoadFile(files[index]);
                };
            }
            
            fileView.Init(i, files[i], isLoadMenu ? loadAction : saveAction);
        }
    }  
    
    private void ClearSaveFileViews() 
    {
        // The template is hidden first so the loop below skips it. Only the active clones are
        // destroyed.
        saveFileTemplate.gameObject.SetActive(false);

        foreach (Transform view in saveFileTemplate.transform.parent) 
        {
            if (view.gameObject.activeSelf) 
            {           
                Destroy(view.gameObject);           
            }
        }
    }
    
    private SaveData CreateSaveState() 
    {
        // The capture order does not matter here, but LoadFile restores these states in a fixed
        // order.
        return new SaveData
        {
            SaveTime = System.DateTime.Now.ToString("MMMM dd, yyyy h:mm tt"),
            StoryState =  StoryManager.Instance.story.state.ToJson(),
            StageStage = StageManager.Instance.GetState(),
            GameState = GameManager.Instance.GetState(),
            AudioState = AudioManager.Instance.GetState(),
            DialogState = DialogView.Instance.GetState()
        };
    }
    
    public void WriteSaveDataToFile(List<SaveData> data) 
    {
        SaveDataList list = new SaveDataList
        {
            DataList = data
        };
        
        // FileMode.Create truncates any existing file, so each write replaces the previous
        // contents.
        dataStream = new FileStream(Application.persistentDataPath + "/SaveData.data", FileMode.Create);
        converter.Serialize(dataStream, list);
        dataStream.Close();
    }

    public List<SaveData> ReadSaveDataFromFile() 
    {
        // The list is always returned with exactly three slots. When the file is missing or
        // unreadable, all three are empty defaults.
        List<SaveData> saveInfo = new List<SaveData>();
        
        // Initiate the first list of three save files
        for (int i = 0; i < 3; i++)
        {
            saveInfo.Add(new SaveData());
        } 
        
        string path = Application.persistentDataPath + "/SaveData.data";

        if (!File.Exists(path)) 
        {
            return saveInfo;
        }

        dataStream = new FileStream(path, FileMode.Open);
        SaveDataList data = null;
        try
        {
            // The as-cast gives null when the stored object is not a SaveDataList, which is
            // handled the same way as a failed read.
            data = converter.Deserialize(dataStream) as SaveDataList;
        }
        catch (SerializationException e)
        {
            Debug.LogError("Could not read the save file: " + e.Message);
        }
        finally
        {
            dataStream.Close();
        }
        
        Debug.Log(path);

        if (data == null)
        {
            return saveInfo;
        }

        // Stored entries are copied into slots by position, up to three. For example, a file with
        // two entries fills slots 0 and 1 and leaves slot 2 empty. Any entries beyond three are
        // ignored.
        for (int i = 0; i < data.DataList.Count && i < saveInfo.Count; i++) 
        {
            saveInfo[i] = data.DataList[i];
        }
        
        return saveInfo;
    }
    
    public void LoadFile(SaveData data) 
    {                        
       // The story JSON is parsed and written back out as reformatted text before it is handed on.
       // Invalid JSON makes JObject.Parse throw here, before any manager state changes.
       data.StoryState = JObject.Parse(data.StoryState).ToString();
        
       // The story is restored first, and both it and the dialog view receive the saved
       // conversation flag taken from the game state.
       StoryManager.Instance.LoadStoryState(data.StoryState, data.GameState.inConversation);
       StageManager.Instance.LoadState(data.StageStage);
       AudioManager.Instance.LoadState(data.AudioState); 
       GameManager.Instance.LoadState(data.GameState);
       DialogView.Instance.LoadState(data.DialogState, data.GameState.inConversation);

       GameManager.Instance.ToggleHUD(true, 0f);

       EventManager.TriggerEvent("LoadedSaveState", null);
       
       Close();
    }
}
