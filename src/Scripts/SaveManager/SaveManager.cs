/*
 * Serializable containers for save files: a list of entries, each holding a time string, Ink and
 * audio state strings, and stage, game and dialog state objects. SaveDataBinder limits which types
 * a deserializer may create while reading them back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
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

// Only the save's own types may be read back from a save file.
public class SaveDataBinder : SerializationBinder
{
      private static readonly Type[] saveTypes =
      {
            typeof(SaveDataList), typeof(List<SaveData>), typeof(SaveData),
            typeof(StageManager.State), typeof(StageCharacter.State),
            typeof(GameManager.GameState), typeof(GameManager.ScreenShakeData), typeof(DialogView.DialogState)
      };

      /// <summary>
      /// Only the full type name is compared, and assemblyName is ignored. Nested types use '+' in
      /// FullName, as in "GameManager+GameState". Any other name throws SerializationException.
      /// </summary>
      public override Type BindToType(string assemblyName, string typeName)
      {
            foreach (Type type in saveTypes)
            {
                  if (type.FullName == typeName)
                  {
                        return type;
                  }
            }

            throw new SerializationException("Not a save type: " + typeName);
      }
}
