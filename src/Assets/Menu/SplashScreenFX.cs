/*
 * Plays the splash sequence once the scene starts: after a short pause the logo appears with a
 * sound, stays 2.5 seconds, fades out over one second, and then the Main scene loads.
 */
using DG.Tweening;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SplashScreenFX : MonoBehaviour
{
	[SerializeField]
	private AudioSource splashAudioSrc;

	[SerializeField]
	private AudioClip splashSound;

	[SerializeField]
	private Image logo;

	private IEnumerator Start()
	{
		yield return new WaitForSeconds(0.25f);
		logo.gameObject.SetActive(value: true);
		splashAudioSrc.PlayOneShot(splashSound);
		yield return new WaitForSeconds(2.5f);
		yield return logo.DOFade(0f, 1f).WaitForCompletion();
		SceneManager.LoadScene("Main");
	}
}
