/*
 * Drives one inventory slot button. Init either fills the slot with an item's thumbnail and click
 * handler, or shows it as an empty, disabled slot. SetSelected sets the animator's Selected flag.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class InventoryItemThumbnailView : MonoBehaviour
{
    [field: SerializeField]
    public InventoryItem ItemData { get; private set; }
    public string ItemKey { get; private set; }
    [SerializeField]
    private Image _thumbnailImage;
    [SerializeField]
    private Image _thumbnailBorder;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private Button _button;

    public void Init(InventoryItem itemData, string itemKey, UnityAction onClick)
    {
        _thumbnailImage.gameObject.SetActive(itemData != null);
        _button.enabled = (itemData != null);
        // With a null item, ItemData and ItemKey keep their previous values and no listener is
        // added. Only the border dims, to alpha 0.2 against 0.75 for a filled slot.
        if (itemData != null)
        {
            ItemData = itemData;
            ItemKey = itemKey;
            _thumbnailImage.sprite = itemData.ThumbnailCloseup;
            _thumbnailBorder.color = new Color(1f, 1f, 1f, 0.75f);
            _button.onClick.AddListener(onClick);
        }
        else
        {
            _thumbnailBorder.color = new Color(1f, 1f, 1f, 0.2f);
        }
    }

    public void SetSelected(bool flag)
    {
        _animator.SetBool("Selected", flag);
    }
}
