/*
 * Floor tile that shatters as the player gets near. Init marks it as not floor, and the meteor
 * child starts hidden at its local origin. Once playerDistance falls to startDistance, OnMove
 * plays the break animation, sends a "BossHit" sound event and shows the meteor, which then rises
 * every move call. The editor preview shows the meteor instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class BreakingTile : Tile
{
    [SerializeField] private float startDistance = 10;
    [SerializeField] private float meteorSpeed = 5;
    [SerializeField] private Transform meteor;
    [SerializeField] private SimpleSpriteAnimator tileAnimator;

    private bool hitTriggered;
    
    public override void Init(Color color, int levelRow = -1)
    {
        base.Init(color, levelRow);
        floor = false;
        // Resetting this flag lets a reused tile break again after another Init.
        hitTriggered = false;
        
        if(meteor != null)
        {
            meteor.localPosition = new Vector3(0, 0, meteor.localPosition.z);
            meteor.gameObject.SetActive(false);
        }
    }

    public override void LevelEditorPreviewInit(Color color, int levelRow = -1)
    {
        Init(color, levelRow);
        if(meteor != null)
        {            
            // The preview hides the tile sprite and shows the meteor at its local origin. The
            // animator is only touched when the meteor is assigned.
            tileAnimator.StartAnimation("Invisible");
            meteor.localPosition = Vector3.zero;
            meteor.gameObject.SetActive(true);
        }
    }

    public override void OnMove(float playerDistance)
    {
        base.OnMove(playerDistance);

        if (!hitTriggered)
        {
            // With the default startDistance of 10, the break fires once on the first move call at
            // a distance of 10 or less.
            if (playerDistance <= startDistance)
            {
                tileAnimator.StartAnimation("Invisible");
                tileAnimator.StartOneShotAnimation("Break");

                EventManager.TriggerEvent("RunnerSFX", 
                    new Dictionary<string, object>() {{"name", "BossHit"}});
                
                if (meteor != null)
                {
                    meteor.gameObject.SetActive(true);
                }

                hitTriggered = true;
            }
        }

        // The meteor keeps rising for as long as it is active. For example, at speed 5 and a delta
        // time of 0.02 it moves up 0.1 per call.
        if (meteor != null && meteor.gameObject.activeSelf)
        {
            var localPosition = meteor.localPosition;
            localPosition.y += meteorSpeed * Time.deltaTime;
            meteor.localPosition = localPosition;
        }
    }
}
