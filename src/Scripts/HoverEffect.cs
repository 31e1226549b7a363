/*
 * Gives each Image its own copy of its material, then sets the shader's glow value to 1 on mouse
 * enter and back to 0 on mouse exit, unless the effect was switched off.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class HoverEffect : MonoBehaviour
{
	[SerializeField] [Range(0.0f, 1.0f)] private float alphaMinimumForHover = 1.0f;
	private bool _listenerActive = true;

	private Image _image;
	private Material _material;

	private void Start()
	{
		_image = GetComponent<Image>();
		// Copying the material keeps glow changes on this object only; OnDestroy destroys the
		// copy.
		_material = new Material(_image.material);

		_material.SetFloat("_GlowScale", 0);
		// Halftone tiling follows the rect size, so a 200 by 100 rect gives a scale of 3.5 by
		// 1.75.
		_material.SetTextureScale("_HalftonePattern", new Vector2(0.0175f * _image.rectTransform.rect.width, 0.0175f * _image.rectTransform.rect.height));
		_image.material = _material;

		_image.alphaHitTestMinimumThreshold = alphaMinimumForHover;
	}

	private void OnDestroy()
	{
		Destroy(_material);
	}

	public void OnMouseEnter()
	{
		if (_material != null && _listenerActive)
		{
			_material.SetFloat("_GlowScale", 1);
		}
	}

	public void OnMouseExit()
	{
		// Exit ignores _listenerActive, so switching the effect off while hovered still clears the
		// glow.
		if (_material != null)
		{
			_material.SetFloat("_GlowScale", 0);
		}
	}

	public void ToggleEffectEnabled(bool flag)
	{
		_listenerActive = flag;
	}
}
