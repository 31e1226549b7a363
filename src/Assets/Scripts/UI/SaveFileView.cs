/*
 * Fills one save-slot row with the slot number and click action, and also the player name,
 * location, save time and thumbnail when the save holds story state. A slot counts as filled only
 * if StoryState is non-empty, and null SaveData counts as empty. Two element lists switch between
 * the filled and empty looks.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

public partial class SaveFileView : MonoBehaviour 
{
    [SerializeField] private TextMeshProUGUI _slotNumber;
    [SerializeField] private TextMeshProUGUI _playerName;
    [SerializeField] private TextMeshProUGUI _dateTime;
    [SerializeField] private TextMeshProUGUI _locationName;
    
    [SerializeField] private Image _playerEnvironmentThumb;
    [SerializeField] private Image _capsuleBacking;

    [SerializeField] private SpriteAtlas _locationThumbSprites;
    
    [SerializeField] private List<Graphic> _fileWithDataElements;
    [SerializeField] private List<Graphic> _noFileDataElements;
    
    [SerializeField] private List<Graphic> buttonElements;
    
    [SerializeField] private Button _button;

    private UnityEngine.Events.UnityAction _onClick;

    public void Init(int index = -1, SaveData data = null, UnityEngine.Events.UnityAction onClick = null)
    {
        // Labels are one-based, so the default index -1 shows "0".
        _slotNumber.text = (index + 1).ToString();
        // Old listeners are cleared so a reused row never fires a previous slot's action; without
        // an action the button is not interactable.
        _button.onClick.RemoveAllListeners();

        _onClick = onClick;
        
        if (_onClick != null)
        {
            _button.onClick.AddListener(_onClick);    
        }

        _button.interactable = onClick != null;
        
        UpdateInfoText(data);
    }

    public void UpdateInfoText(SaveData data)
    {
        foreach (var i in _fileWithDataElements)
        {
            i.enabled = !string.IsNullOrEmpty(data?.StoryState);
        }

        foreach (var i in _noFileDataElements)
        {
            i.enabled = string.IsNullOrEmpty(data?.StoryState);
        }

        foreach (var i in buttonElements)
        {
            i.enabled = _onClick != null;
        }

        // An empty slot that cannot be clicked is dimmed to 20% opacity.
        _capsuleBacking.color = !string.IsNullOrEmpty(data?.StoryState) || _onClick != null ? Color.white : new Color(1, 1, 1, 0.2f);
        
        // For an empty slot the texts and thumbnail are not touched.
        if (!string.IsNullOrEmpty(data?.StoryState))
        {
            _playerName.text = data.GameState.playerName;

            var env = data.GameState.environment;
            
            // Known environments get a fixed display name, and three of them share one.
            if (env == "Prologue" || env == "MessyDiningCar" || env == "LockdownDiningCar")
            {
                _locationName.text = "Ristorante";
            }
            else if (env == "Library")
            {
                _locationName.text = "Biblioteca";
            }
            else if (env == "DiningCloset")
            {
                _locationName.text = "Ripostiglio";
            }
            else if (env == "SafeRoom")
            {
                _locationName.text = "Cassaforte";
            }
            else if (env == "Casino")
            {
                _locationName.text = "Casinò";
            }
            else if (env == "Lounge")
            {
                _locationName.text = "Salone";
            }
            else if (env == "Conductor_Car")
            {
                _locationName.text = "Sala Macchine";
            }
            else if (env == "Final_Push")
            {
                _locationName.text = "Scontro Finale";
            }
            else
            {
                // Others are split into words: "DiningCar" and "Dining_Car" both become "Dining
                // Car".
                _locationName.text = SplitCamelCase(data.GameState.environment).Replace("_", " ").Trim();    
            }
            
            if (!string.IsNullOrEmpty(data.SaveTime))
            {
                _dateTime.text = data.SaveTime;
                _dateTime.gameObject.SetActive(true);
            }
            else
            {
                _dateTime.gameObject.SetActive(false);
            }

            // The thumbnail is looked up by the raw environment name, not the display name.
            _playerEnvironmentThumb.sprite = _locationThumbSprites.GetSprite("save_thumb_" + data.GameState.environment);
        }
    }

    private static string SplitCamelCase(string name)
    {
        // Adds a space between a lower-case letter or digit and a capital, and before the last
        // capital of a run that is followed by lower case, so "HTMLParser" becomes "HTML Parser".
        return Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
    }
}
