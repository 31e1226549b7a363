/*
 * Sets up a dialog choice button. A trailing type tag is stripped from the choice text and used to
 * pick a backing sprite from availableTypes. The click handler is then attached to the button.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DialogChoiceButton : MonoBehaviour
{
    [SerializeField] private List<ChoiceType> availableTypes;

    [Header("UI Refs")]
    [SerializeField] private Button _button;
    [SerializeField] private TextMeshProUGUI _text;
    [SerializeField] private Image _backing;


    public void Initialize(string text, UnityEngine.Events.UnityAction onClick)
    {
        string choiceTypeTag = "";
        // For example, "Go left >>>> Brave Choice" displays as "Go left" with the tag "Brave". The
        // text must end with "Choice", and the match starts at the first ">>>>".
        var typeRegexPattern = ">>>>.*Choice$";
        if (Regex.IsMatch(text, typeRegexPattern))
        {
            choiceTypeTag = Regex.Match(text, typeRegexPattern).Value;
            text = text.Replace(choiceTypeTag, "").Trim();
            choiceTypeTag = choiceTypeTag.Replace(">>>>", "");
            choiceTypeTag = choiceTypeTag.Replace("Choice", "");
            choiceTypeTag = choiceTypeTag.Trim();
        }

        _text.text = text;

        if (!string.IsNullOrEmpty(choiceTypeTag))
        {
            // The comparison ignores case and the loop does not stop early, so the last matching
            // entry sets the sprite. With no match, the backing keeps its existing sprite.
            foreach (ChoiceType type in availableTypes)
            {
                if (string.Equals(type.Type, choiceTypeTag, StringComparison.OrdinalIgnoreCase))
                {
                    _backing.sprite = type.Sprite;
                }
            }
        }

        _button.onClick.AddListener(onClick);
    }

    [Serializable]
    public struct ChoiceType
    {
        public string Type;
        public Sprite Sprite;
    }
}
