/*
 * Drives the settings screen: a resolution dropdown, the fullscreen mode, and three tabs. Start
 * reads the saved fullscreen preference, resets to 1920x1080 when the saved monitor differs from
 * the current one, and builds a fallback resolution table. It then fills the dropdown, wires the
 * tab buttons and hides the screen. While the screen is active, a fullscreen preference change or
 * a switch of the main window's monitor rebuilds the dropdown. SetResolution depends on the
 * dropdown's option order matching filteredResolutions.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsScreen : MonoBehaviour
{    
    private static SettingsScreen _instance;
    public static SettingsScreen Instance => _instance;
    
    [SerializeField] private TMP_Dropdown resolutionDropdown;

    /// <summary>
    /// This is the platform's full list of resolutions. filteredResolutions holds the subset shown
    /// in the dropdown, index for index.
    /// </summary>
    private Resolution[] resolutions;
    private List<Resolution> filteredResolutions;
    private float currentRefreshRate;
    private int currentResolutionIndex = 0;

    [SerializeField] private List<TabNavigationData> tabs;
    [SerializeField] private Button buttonGeneralTab;
    [SerializeField] private Button buttonGraphicsAudioTab;
    [SerializeField] private Button buttonAssistTab;

    private FullScreenMode fullScreenMode = FullScreenMode.ExclusiveFullScreen;

    /// <summary>
    /// This is the upper bound for the fallback table. It is taken from the current resolution at
    /// start and again whenever the monitor changes.
    /// </summary>
    private Resolution maxResolution;
    private Resolution[] defaultResolutions;
    
    private string currentDisplayName;

    [System.Serializable]
    public enum NavigationTabType
    {
        General,
        GraphicsAudio,
        Assist
    }

    [System.Serializable]
    public struct TabNavigationData
    {
        public NavigationTabType Type;
        public Button Button;
        public GameObject Content;
        public ImageBooleanStateSwap SpriteSwap;
    }
    
    void Awake ()
    {
       if (_instance != null)
       {
          Destroy(gameObject);
          return;
       }
        
       _instance = this;
    }
    
    void Start()
    {
        // A stored value above zero, or no stored value at all (default 1), means exclusive
        // fullscreen. Zero or below means windowed.
        fullScreenMode = PlayerPrefs.GetInt("FullscreenMode", 1) > 0 ? FullScreenMode.ExclusiveFullScreen : FullScreenMode.Windowed;
        
        resolutions = Screen.resolutions;
        currentRefreshRate = Screen.currentResolution.refreshRate;
        filteredResolutions = new List<Resolution>();
        
        string savedName = PlayerPrefs.GetString("MonitorDisplayName");
        currentDisplayName = Screen.mainWindowDisplayInfo.name;
        
        // The reset is skipped on first run, when no monitor name is saved yet. The name is only
        // saved later by CheckForDisplayUpdates.
        if (!string.IsNullOrEmpty(savedName) && currentDisplayName != savedName) 
        {
            Screen.SetResolution(1920, 1080, fullScreenMode);
        }
        
        PopulateDefaultResolutions();
        UpdateDropdownOptions();

        buttonGeneralTab.onClick.AddListener(() => { SwitchTab(NavigationTabType.General); });
        buttonGraphicsAudioTab.onClick.AddListener(() => { SwitchTab(NavigationTabType.GraphicsAudio); });
        buttonAssistTab.onClick.AddListener(() => { SwitchTab(NavigationTabType.Assist); });
        
        SwitchTab(NavigationTabType.General);
        
        Close();
    }

    private void PopulateDefaultResolutions()
    {
        // Each fallback entry uses the refresh rate read in Start, rounded down to an integer.
        maxResolution = Screen.currentResolution;
        
        defaultResolutions = new Resolution[] {
            new Resolution {width = 1024, height = 576, refreshRate = (int)currentRefreshRate},
            new Resolution {width = 1280, height = 720, refreshRate = (int)currentRefreshRate},
            new Resolution {width = 1920, height = 1080, refreshRate = (int)currentRefreshRate},
            new Resolution {width = 2560, height = 1440, refreshRate = (int)currentRefreshRate},
            new Resolution {width = 3200, height = 1800, refreshRate = (int)currentRefreshRate},
            new Resolution {width = 3840, height = 2160, refreshRate = (int)currentRefreshRate}
        };
    }

    private void OnEnable() 
    {           
        // The listener is only attached while the screen is enabled. Because Start closes the
        // screen, fullscreen preference changes are handled only while it is open.
        EventManager.StartListening("PlayerPrefUpdated", OnPlayerPrefUpdated);
    }

    private void OnDisable() 
    {    
        EventManager.StopListening("PlayerPrefUpdated", OnPlayerPrefUpdated);
    }

    private void OnPlayerPrefUpdated(Dictionary<string, object> message) 
    {
        if (!message.ContainsKey("PlayerPrefKey"))
        {
            return;
        }
        
        string key = (string)message["PlayerPrefKey"]; 
        
        if (key == "FullscreenMode")
        {
          bool enabled = PlayerPrefs.GetInt("FullscreenMode", 1) > 0;

          ToggleFullscreen(enabled);
        }
    }  
    
    void ToggleFullscreen(bool flag)
    {
        if(flag)
        {
            // The field and the screen are kept in step so that later SetResolution calls reuse
            // the same mode.
            Screen.fullScreenMode = fullScreenMode = FullScreenMode.ExclusiveFullScreen;
        }
        else
        {
            Screen.fullScreenMode = fullScreenMode = FullScreenMode.Windowed;
        }
        
        UpdateDropdownOptions();
    }

    public void SetResolution(int resolutionIndex)
    {
        // The dropdown index maps directly into filteredResolutions. UpdateDropdownOptions builds
        // the options from that list in the same order.
        Resolution resolution = filteredResolutions[resolutionIndex];
        
        Screen.SetResolution(resolution.width, resolution.height, fullScreenMode);
    }
    
    public void UpdateDropdownOptions()
    {
        resolutions = Screen.resolutions;
        filteredResolutions = new List<Resolution>();
        
        resolutionDropdown.ClearOptions();

        currentRefreshRate = Screen.currentResolution.refreshRate;

        for (int i = 0; i < resolutions.Length; i++)
        {
            // Mathf.Approximately allows only a very small tolerance, so only true 16:9 sizes
            // pass. For example, 1920/1080 passes, while 1366/768 (about 1.7786) is rejected.
            bool is16By9 = Mathf.Approximately((float)resolutions[i].width/(float)resolutions[i].height, 16f/9f);
                        
            if(resolutions[i].refreshRate == currentRefreshRate && is16By9)
            {
                filteredResolutions.Add(resolutions[i]);
            }
        }
        
        // When one or no native 16:9 mode matches the current refresh rate, the list is topped up
        // from the fallback table.
        if (filteredResolutions.Count <= 1) 
        {
            PopulateResolutionsForRetinaDisplay();
        }

        List<string> options = new List<string>();

        for (var i = 0; i < filteredResolutions.Count; i++)
        {
            Resolution r = filteredResolutions[i];
            string option = r.width + "x" + r.height + " " + r.refreshRate + " Hz";
        
            options.Add(option);
        
            // The selection follows the current window size. If no entry matches, the index from
            // the previous build is kept.
            if (r.width == Screen.width && r.height == Screen.height)
            {
                currentResolutionIndex = i;
            }
        }
        
        resolutionDropdown.AddOptions(options);
        
        resolutionDropdown.value = currentResolutionIndex;
        resolutionDropdown.RefreshShownValue();
    }

    public void SwitchTab(NavigationTabType navigateTo)
    {
        foreach (var t in tabs)
        {
            // Only the selected tab's button is disabled, its content shown and its sprite set on;
            // every other tab gets the reverse.
            t.Button.interactable = !(t.Type == navigateTo);
            t.Content.SetActive(t.Type == navigateTo);
            t.SpriteSwap.SetIsOn(t.Type == navigateTo);
        }
    }
    
    void PopulateResolutionsForRetinaDisplay()
    {
        // Fallback entries are added only if they fit within maxResolution. When one native mode
        // is already listed, any fallback with the same width is skipped. For example, with a
        // 2560x1440 maximum and 1920x1080 already listed, 1024, 1280 and 2560 widths are appended
        // after it, so the list is not sorted.
        bool foundMatchingRetinaResolution = filteredResolutions.Count > 0;
        
        for (int i = 0; i < defaultResolutions.Length; i++)
        {
            if (defaultResolutions[i].height <= maxResolution.height && defaultResolutions[i].width <= maxResolution.width)
            {   
                if (foundMatchingRetinaResolution) 
                {
                    if (filteredResolutions[0].width != defaultResolutions[i].width) 
                    {
                        filteredResolutions.Add(defaultResolutions[i]);
                    }
                }
                else 
                {
                    filteredResolutions.Add(defaultResolutions[i]);
                }
            }
        }
    }

    void Update()
    {
        CheckForDisplayUpdates();
    }
    
    public void CheckForDisplayUpdates()
    {
        // Monitor changes are only checked when more than one display is connected. Update calls
        // this every frame, but only while the screen is active.
        if (Display.displays.Length > 1) 
        {
            if (Screen.mainWindowDisplayInfo.name != currentDisplayName)
            {
                currentDisplayName = Screen.mainWindowDisplayInfo.name;
                
                PlayerPrefs.SetString("MonitorDisplayName", currentDisplayName);
            
                maxResolution = Screen.currentResolution;

                UpdateDropdownOptions();
            }
        }
    }
    
    public void Open() 
    {       
        // The dropdown is rebuilt on every open so it matches the current window size and mode.
        UpdateDropdownOptions();

        string messageName = "PauseMenuChildUpdated";
        var message = new Dictionary<string, object>();

        message.Add("isScreenActive", true);
        
        EventManager.TriggerEvent(messageName, message); 
        
        gameObject.SetActive(true);
    }
    
    public void Close() 
    {       
        // The screen is deactivated before the pause menu is told it closed. This also removes the
        // preference listener through OnDisable.
        gameObject.SetActive(false);

        string messageName = "PauseMenuChildUpdated";
        var message = new Dictionary<string, object>();

        message.Add("isScreenActive", false);
        
        EventManager.TriggerEvent(messageName, message); 
    }
}
