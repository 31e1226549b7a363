/*
 * Reveals a TMP_Text one more character every timeBetweenCharacters seconds from a coroutine; Skip
 * sets a flag that ends the loop and shows all text at once.
 */
using System.Collections;
using TMPro;
using UnityEngine;


public class DialogTextAnimator : MonoBehaviour {
	[SerializeField] private float timeBetweenCharacters = 0.03f;

	private TMP_Text text;
	private bool skipCalled;

	private void Awake() {
		text = GetComponent<TMP_Text>();
	}

	public IEnumerator AnimateTextCoroutine() {
		skipCalled = false;
		int characterCount = text.GetParsedText().Length;
		for (int i = 0; i < characterCount && !skipCalled; i++) {
			text.maxVisibleCharacters = i;
			yield return new WaitForSeconds(timeBetweenCharacters);
		}
		// The loop leaves at most length minus one visible ("Hi" shows 0, then 1), so this line
		// reveals the rest.
		text.maxVisibleCharacters = 99999;
	}

	public void Skip() {
		skipCalled = true;
		text.maxVisibleCharacters = 99999;
	}
}
