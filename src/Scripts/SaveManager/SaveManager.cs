using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SaveDataList
{
      public List<SaveData> DataList;
}
 
[System.Serializable]
public class SaveData
{
      public string SaveTime;
      public string StoryState;
      public StageManager.State StageStage;
      public GameManager.GameState GameState;
      public DialogView.DialogState DialogState;
      public string AudioState;
}
