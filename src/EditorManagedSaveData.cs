/*
 * Wraps one saved run as a JSON string plus editor bookkeeping: a name, a forced scenario name,
 * created and modified times, and a launch flag. SetSaveData detects whether the JSON holds a
 * SaveData or a RunAggregateData, stores it and builds the matching live object with
 * CreateSaveDataFromJson, while CreateJsonFromSaveData writes the live object back into the
 * string. The live objects are private fields without SerializeField, so Unity does not persist
 * them: after this class is loaded they are null until CreateSaveDataFromJson runs again. At most
 * one live object is set at a time, and the convenience getters read whichever one is set, with
 * fixed fallbacks when neither is.
 */
using System;
using System.Linq;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.Assertions;

[Serializable]
public sealed class EditorManagedSaveData
{
    [SerializeField] private string managedSaveGameName = string.Empty;
    [SerializeField] private string managedSaveGameForceScenarioName = string.Empty;
    /// <summary>
    /// Times are stored as strings from DateTime.ToString, which follows the current culture, and
    /// read back with DateTime.TryParse; DateTime.MinValue marks a time that was never set.
    /// </summary>
    [SerializeField] private string managedSaveGameCreatedTime = DateTime.MinValue.ToString();
    [SerializeField] private string managedSaveGameLastModifiedTime = DateTime.MinValue.ToString();
    [SerializeField] private bool managedSaveGameLaunchOriginalRunType = false;
    [SerializeField] private string saveDataJson = "";
    [SerializeField] private SaveDataType saveDataType;

    private SaveData saveData;
    private RunAggregateData runAggregateData;

    public void SetManagedSaveGameName(string value)
    {
        this.managedSaveGameName = value;
    }

    public string GetManagedSaveGameName()
    {
        return this.managedSaveGameName;
    }

    public void SetManagedSaveGameForceScenarioName(string value)
    {
        this.managedSaveGameForceScenarioName = value;
    }

    public string GetManagedSaveGameForceScenarioName()
    {
        return this.managedSaveGameForceScenarioName;
    }

    /// <summary>
    /// Resets both times to now when either fails to parse or still holds MinValue, so the pair is
    /// always replaced together; a new instance, whose defaults hold MinValue, gets both stamped
    /// here.
    /// </summary>
    public void InitializeManagedSaveGameTime()
    {
        DateTime now = DateTime.Now;

        if (!DateTime.TryParse(this.managedSaveGameCreatedTime, out DateTime parsedCreatedTime) || parsedCreatedTime == DateTime.MinValue ||
            !DateTime.TryParse(this.managedSaveGameLastModifiedTime, out DateTime parsedLastModifiedTime) || parsedLastModifiedTime == DateTime.MinValue)
        {
            this.managedSaveGameCreatedTime = now.ToString();
            this.managedSaveGameLastModifiedTime = now.ToString();
        }
    }

    /// <summary>
    /// Returns MinValue when the stored string cannot be parsed, for example one written in another
    /// culture's date format.
    /// </summary>
    public DateTime GetManagedSaveGameCreatedTime()
    {
        if (!DateTime.TryParse(this.managedSaveGameCreatedTime, out DateTime parsedDateTime))
        {
            return DateTime.MinValue;
        }
        return parsedDateTime;
    }
    
    public void UpdateManagedSaveGameLastModifiedTime()
    {
        this.managedSaveGameLastModifiedTime = DateTime.Now.ToString();
    }

    public DateTime GetManagedSaveGameLastModifiedTime()
    {
        if (!DateTime.TryParse(this.managedSaveGameLastModifiedTime, out DateTime parsedDateTime))
        {
            return DateTime.MinValue;
        }
        return parsedDateTime;
    }

    public bool ShouldLaunchOriginalRunType
    {
        get { return this.managedSaveGameLaunchOriginalRunType; }
        set { this.managedSaveGameLaunchOriginalRunType = value; }
    }

    public string GetSaveDataJson()
    {
        return this.saveDataJson;
    }

    public SaveDataType GetSaveDataType()
    {
        return this.saveDataType;
    }

    public SaveData GetSaveData()
    {
        return this.saveData;
    }

    public RunAggregateData GetRunAggregateData()
    {
        return this.runAggregateData;
    }

    /// <summary>
    /// Prefers the SaveData object and otherwise returns the RunAggregateData object, which is null
    /// when neither was loaded.
    /// </summary>
    public BaseSaveData GetBaseSaveData()
    {
        if (this.saveData != null)
        {
            return this.saveData;
        }

        return this.runAggregateData;
    }

    public bool TryGetSaveData(out SaveData saveDataResult)
    {
        saveDataResult = this.saveData;
        return saveDataResult != null;
    }

    public bool TryGetRunAggregateData(out RunAggregateData runAggregateDataResult)
    {
        runAggregateDataResult = this.runAggregateData;
        return runAggregateDataResult != null;
    }

    public bool TryGetBaseSaveData(out BaseSaveData baseSaveDataResult)
    {
        baseSaveDataResult = this.GetBaseSaveData();
        return baseSaveDataResult != null;
    }

    /// <summary>
    /// The type has to be detected before CreateSaveDataFromJson runs, because that method picks
    /// what to build from saveDataType. JSON with neither marker key gives None, and both live
    /// objects end up null.
    /// </summary>
    public void SetSaveData(string setSaveDataJson)
    {
        this.saveDataType = DetectSaveDataType(setSaveDataJson);
        this.saveDataJson = setSaveDataJson;
        this.CreateSaveDataFromJson();
    }

    /// <summary>
    /// Clears both objects first, so a failed or mismatched load never leaves a stale object
    /// behind. Parse exceptions are swallowed, and a parsed object whose starting conditions have
    /// an empty ClassId is also treated as a failed load, logged and dropped.
    /// </summary>
    public void CreateSaveDataFromJson()
    {
        saveData = null;
        runAggregateData = null;

        if (this.saveDataType == SaveDataType.SaveData)
        {
            try
            {
                SaveData loadedSaveData = ScriptableObject.CreateInstance<SaveData>();
                JsonUtility.FromJsonOverwrite(this.saveDataJson, loadedSaveData);
                this.saveData = loadedSaveData;
            }
            catch {}

            if (this.saveData == null || string.IsNullOrEmpty(this.saveData.GetStartingConditions().ClassId))
            {
                Log.Warning(LogGroups.Tools, $"EditorManagedSaveData: Failed to load SaveData");
                this.saveData = null;
            }
        }
        else if (this.saveDataType == SaveDataType.RunAggregateData)
        {
            try
            {
                RunAggregateData loadedRunAggregateData = ScriptableObject.CreateInstance<RunAggregateData>();
                JsonUtility.FromJsonOverwrite(this.saveDataJson, loadedRunAggregateData);
                this.runAggregateData = loadedRunAggregateData;
            }
            catch {}

            if (this.runAggregateData == null || string.IsNullOrEmpty(this.runAggregateData.GetStartingConditions().ClassId))
            {
                Log.Warning(LogGroups.Tools, $"EditorManagedSaveData: Failed to load RunAggregateData");
                this.runAggregateData = null;
            }
        }
    }

    /// <summary>
    /// Serializes only when the live object matches saveDataType. An exception or empty result
    /// keeps the previous JSON and logs a warning, so a failed write never blanks the stored save.
    /// </summary>
    public void CreateJsonFromSaveData()
    {
        if ((this.saveDataType == SaveDataType.SaveData && this.saveData != null) || (this.saveDataType == SaveDataType.RunAggregateData && this.runAggregateData != null))
        {
            string newSaveDataJson = "";
            try
            {
                object saveDataObject = this.saveData != null ? (object)this.saveData : (object)this.runAggregateData;
                newSaveDataJson = JsonUtility.ToJson(saveDataObject);
            }
            catch {}

            if (string.IsNullOrEmpty(newSaveDataJson))
            {
                Log.Warning(LogGroups.Tools, $"EditorManagedSaveData: Failed to serialize save data to json");
            }
            else
            {
                this.saveDataJson = newSaveDataJson;
            }
        }
    }

    /// <summary>
    /// Detects the type by a key name as JsonUtility writes it, quoted and followed directly by a
    /// colon. gameSequence is checked first, so JSON containing both keys counts as SaveData.
    /// </summary>
    private static SaveDataType DetectSaveDataType(string json)
    {
        if (json.Contains("\"gameSequence\":"))
        {
            return SaveDataType.SaveData;
        }
        if (json.Contains("\"numBattlesWon\":"))
        {
            return SaveDataType.RunAggregateData;
        }
        return SaveDataType.None;
    }

    /// <summary>
    /// This getter and the three below forward to the loaded object and return a fixed fallback
    /// when none is loaded: "unknownId", RunType.Class, an empty share code or an unknown build
    /// version.
    /// </summary>
    public string GetID()
    {
        return this.GetBaseSaveData()?.GetID() ?? "unknownId";
    }

    public RunType GetRunTypeEnum()
    {
        return this.GetBaseSaveData()?.GetRunTypeEnum() ?? RunType.Class;
    }

    public string GetShareCode()
    {
        return this.GetBaseSaveData()?.GetShareCode() ?? "";
    }

    public BuildVersion GetBuildVersion()
    {
        return this.GetBaseSaveData()?.GetBuildVersion() ?? BuildVersion.CreateUnknownVersion();
    }

    /// <summary>
    /// A SaveData counts as endless once its run state's loop index is above 0; a RunAggregateData
    /// answers through its own IsEndless, and with nothing loaded the run is not endless.
    /// </summary>
    public bool IsEndlessRun()
    {
        if (this.saveData != null)
        {
            return this.saveData.GetRunState().GetLoopIndex() > 0;
        }
        else if (this.runAggregateData != null)
        {
            return this.runAggregateData.IsEndless();
        }
        return false;
    }

    public void MakeEndless()
    {
    }

    public void ReplaceReplayData(ReplayData replayDataNew)
    {
    }
}
