/*
 * Keeps the level to run in _readyLevelData and starts an asynchronous Addressables load of the
 * Runner prefab. RunnerGameLoaded receives the handle when the load completes.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

public partial class FinalPushManager
{
    void Init(RunnerLevelData level)
    {
        _readyLevelData = level;
        RunnerGameAsynchOperationHandle = Addressables.LoadAssetAsync<GameObject>("Minigames/Runner");
        RunnerGameAsynchOperationHandle.Completed += RunnerGameLoaded;
    }
}
