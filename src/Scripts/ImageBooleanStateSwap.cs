/*
 * Shows spriteOn or spriteOff according to isOn, refreshing on Start, in SetIsOn, and in Update
 * whenever isOn was set directly.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UnityEngine.UI.Image))]
public class ImageBooleanStateSwap : MonoBehaviour
{
	private bool _cachedIsOn;

	private Image image
	{
		get
		{
			if (_image == null)
			{
				_image = GetComponent<Image>();
			}

			return _image;
		}
	}

	public bool isOn;

	private Image _image;

	[SerializeField] private Sprite spriteOn;
	[SerializeField] private Sprite spriteOff;

	public void SetIsOn(bool flag)
	{
		// Updating the cache as well stops Update from refreshing a second time.
		_cachedIsOn = isOn = flag;
		Refresh();
	}

	void Start()
	{
		Refresh();
	}

	void Update()
	{
		if(isOn != _cachedIsOn)
		{
			_cachedIsOn = isOn;
			Refresh();
		}
	}

	void Refresh()
	{
		image.sprite = isOn ? spriteOn : spriteOff;
	}
}
