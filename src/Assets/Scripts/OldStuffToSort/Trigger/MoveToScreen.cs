/*
 * Asks the game manager to move to the configured screen when triggered, and does nothing if no
 * destination name is set.
 */
using UnityEngine;

public class MoveToScreen : MonoBehaviour
{
    [SerializeField]
    private string DestinationScreen;
    
    public void TriggerMove()
    {
        if (string.IsNullOrWhiteSpace(DestinationScreen))
        {
            return;
        }
        
        GameManager.Instance.MoveToScreen(DestinationScreen);
    }

}
