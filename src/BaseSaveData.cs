/*
 * Holds the identity, build and run-setup data shared by saved runs, feedback reports and error
 * reports, as Unity ScriptableObject fields that JsonUtility can write out. BaseSaveData keeps
 * most run settings inside one StartingConditions value and forwards its getters and setters to
 * it, so those setters change the stored value in place, while GetStartingConditionsCopy and
 * SetStartingConditions move separate copies in and out. FeedbackData and ErrorTrackingData fill
 * the inherited fields through their own Initialize methods and turn themselves into JSON with
 * ToString. CompletedBattleRecord and InitiatorData are plain serializable records kept inside a
 * save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using LansaLix;

public abstract class BaseSaveData : ScriptableObject, IDataID
{
    [SerializeField, HideInInspector] protected BuildVersion buildVersion;
    /// <summary>
    /// FormerlySerializedAs lets data written under the field name version still load into
    /// saveVersion.
    /// </summary>
    [SerializeField, HideInInspector, FormerlySerializedAs("version")] protected int saveVersion;

    /// <summary>
    /// The run type is kept as the enum's name string rather than the enum value; GetRunTypeEnum
    /// parses it back and falls back to Class.
    /// </summary>
    [SerializeField, HideInInspector, ReadOnly] protected string runType = RunType.Class.ToString();
    [SerializeField, HideInInspector] protected string platformUserId = string.Empty;
    [SerializeField, HideInInspector] protected string platformUserDisplayName = string.Empty;
    [SerializeField, HideInInspector, ReadOnly] protected int score;
    /// <summary>
    /// Each new instance gets a fresh GUID here; SetNewId replaces it, and FeedbackData.Initialize
    /// overwrites it with the save id it is given.
    /// </summary>
    [SerializeField, HideInInspector, ReadOnly] protected string id = System.Guid.NewGuid().ToString();
    [SerializeField, HideInInspector, ReadOnly] protected string challengeId = string.Empty;
    [SerializeField, HideInInspector] protected InitiatorData initiatorData;
    /// <summary>
    /// StartingConditions is a value type (FeedbackData takes it as a nullable), so the forwarding
    /// setters below mutate this field itself and no other object sees the change.
    /// </summary>
    [SerializeField, HideInInspector] protected StartingConditions startingConditions;
    [SerializeField, HideInInspector] protected List<CompletedBattleRecord> completedBattles = new List<CompletedBattleRecord>();

    /// <summary>
    /// The build version copy is stored first because the last step reads this.buildVersion.number
    /// to stamp the same version into the starting conditions; swapping the order would stamp the
    /// previous version.
    /// </summary>
    public void SetPlayerIdentity(string platformUserId, string platformUserDisplayName, BuildVersion setBuildVersion)
    {
        this.buildVersion = setBuildVersion.Copy();
        this.platformUserId = platformUserId;
        this.platformUserDisplayName = platformUserDisplayName;
        this.startingConditions.SetVersion(this.buildVersion.number);
    }

    public void SetPlatformUserDisplayName(string platformUserDisplayName)
    {
        this.platformUserDisplayName = platformUserDisplayName;
    }

    public BuildVersion GetBuildVersion()
    {
        return this.buildVersion;
    }

    public string GetPlatformUserId()
    {
        return this.platformUserId;
    }
    
    public string GetPlatformUserDisplayName()
    {
        return this.platformUserDisplayName;
    }

    public string GetID()
    {
        return this.id;
    }

    public InitiatorData GetInitiatorData()
    {
        return this.initiatorData;
    }

    public List<string> GetCovenantIDs()
    {
        return this.startingConditions.Covenants;
    }

    public List<string> GetMutatorIDs()
    {
        return this.startingConditions.Mutators;
    }

    public List<CompletedBattleRecord> GetBattleRecords()
    {
        return this.completedBattles;
    }

    /// <summary>
    /// Returns a separate copy so callers can change it without touching this save;
    /// SetStartingConditions writes changes back.
    /// </summary>
    public StartingConditions GetStartingConditionsCopy()
    {
        return this.startingConditions.Copy();
    }
    /// <summary>
    /// Exposes the stored value through its read-only interface; converting the struct to the
    /// interface boxes a copy, so later setters on this save are not seen through the returned
    /// reference.
    /// </summary>
    public StartingConditions.IReadonly GetStartingConditions() => this.startingConditions;

    public int GetSeed() => this.startingConditions.Seed;

    public void SetSeed(int setSeed)
    {
        this.startingConditions.SetSeed(setSeed);
    }

    public int GetVersion()
    {
        return this.saveVersion;
    }

    public void SetVersion(int setVersion)
    {
        this.saveVersion = setVersion;
    }

    public void SetMainClass(string setID, int championIndex, string randomId)
    {
        this.startingConditions.SetMainClass(setID, championIndex, randomId);
    }

    public string GetMainClassID()
    {
        return this.startingConditions.ClassId;
    }

    public int GetMainChampionIndex() => this.startingConditions.MainChampionIndex;

    public int GetStartingConditionsMainClassLevel()
    {
        return this.startingConditions.ClassLevel;
    }
    public int GetStartingConditionsClassLevel(string classId)
    {
        return this.startingConditions.GetClassLevel(classId);
    }

    public void SetSubClass(string setID, int championIndex, string randomId)
    {
        this.startingConditions.SetSubClass(setID, championIndex, randomId);
    }

    public string GetSubClassID()
    {
        return this.startingConditions.SubclassId;
    }

    public int GetSubChampionIndex() => this.startingConditions.SubChampionIndex;

    public void SetClassLevelsAndUnlocks(StartingConditions.UnlockInfo setUnlockInfo)
    {
        this.startingConditions.SetClassLevelsAndUnlocks(setUnlockInfo);
    }

    public bool IsClassUnlocked(string classId) => this.startingConditions.IsClassUnlocked(classId);
    public bool IsTrueFinalBossUnlocked() => this.startingConditions.IsTrueFinalBossUnlocked();

    public void SetAscensionLevel(int ascensionLevel)
    {
        this.startingConditions.SetAscensionLevel(ascensionLevel);
    }

    public virtual int GetAscensionLevel()
    {
        return this.startingConditions.AscensionLevel;
    }

    public void SetSpChallengeId(string id)
    {
        this.startingConditions.SetSpChallengeId(id);
    }

    public string GetSpChallengeId() => this.startingConditions.SpChallengeId;

    public int GetStartingConditionsSubClassLevel()
    {
        return this.startingConditions.SubclassLevel;
    }

    public void SetPyreCharacterId(string pyreCharacterId, string randomId)
    {
        this.startingConditions.SetPyreCharacterId(pyreCharacterId, randomId);
    }

    public void SetPyreOverrideCharacterId(string pyreOverrideCharacterId)
    {
        this.startingConditions.SetPyreOverrideCharacterId(pyreOverrideCharacterId);
    }

    public string GetPyreCharacterId()
    {
        return this.startingConditions.PyreCharacterId;
    }

    public void SetScore(int setScore)
    {
        this.score = setScore;
    }

    public string GetRunType()
    {
        return this.runType;
    }

    public void SetRunType(RunType t)
    {
        this.runType = t.ToString();
    }

    /// <summary>
    /// Enum.TryParse accepts the names written by SetRunType; any string that fails to parse,
    /// including null or empty, reads as Class instead of throwing.
    /// </summary>
    public RunType GetRunTypeEnum()
    {
        if (Enum.TryParse(this.GetRunType(), out RunType type))
            return type;
        return RunType.Class;
    }

    public string GetChallengeId()
    {
        return this.challengeId;
    }

    public void SetChallengeId(string setId)
    {
        this.challengeId = setId;
    }

    public string GetShareCode()
    {
        return this.initiatorData.ShareCode;
    }

    public void SetInitiatorData(InitiatorData setInitatorData)
    {
        this.initiatorData = setInitatorData;
    }

    /// <summary>
    /// Picks the id that names a shared run: the challenge id for Daily runs, the initiator's share
    /// code for Share runs, and null for every other run type. Empty strings are also turned into
    /// null, so callers need a single null check; for example a Daily run whose challengeId is ""
    /// returns null.
    /// </summary>
    public string GetChallengeOrShareId()
    {
        string id = null;
        switch (this.GetRunTypeEnum())
        {
        case RunType.Daily:
            id = this.GetChallengeId();
            break;
        case RunType.Share:
            id = this.GetShareCode();
            break;
        }
        if (string.IsNullOrEmpty(id)) return null;
        return id;
    }

    public void SetStartingConditions(StartingConditions setConditions)
    {
        // Stores the result of Copy rather than the argument itself, matching
        // GetStartingConditionsCopy on the way out.
        this.startingConditions = setConditions.Copy();
    }

    public void SetNewId()
    {
        this.id = Guid.NewGuid().ToString();
    }
}

[Serializable]
public sealed class CompletedBattleRecord
{
    public int loopIndex;
    public int battleIndex;
    public int scenarioIndex;
    public int turnsLasted;
    public int totalTurns;
    public int healthLost;
    public string trialID;
    public float bossHPRemaining;
    public bool titanTrial;
    /// <summary>
    /// Stays NONE until an outcome is recorded, and NONE counts as neither a score event nor a win.
    /// </summary>
    public ScoreEvent scoreEvent = ScoreEvent.NONE;

    public bool HasScoreEvent()
    {
        return this.scoreEvent != ScoreEvent.NONE;
    }

    /// <summary>
    /// Any non-empty trialID means a trial was on; null and "" both mean none.
    /// </summary>
    public bool WasTrialEnabled()
    {
        return !string.IsNullOrEmpty(this.trialID);
    }

    public bool WasTitanTrialEnabled()
    {
        return this.titanTrial;
    }

    /// <summary>
    /// A battle counts as won when it has any score event other than the three loss events; for
    /// example BossBattleLoss returns false, and NONE returns false because no outcome was
    /// recorded.
    /// </summary>
    public bool WonBattle()
    {
        return (this.scoreEvent != ScoreEvent.NONE)
            && (this.scoreEvent != ScoreEvent.BossBattleLoss)
            && (this.scoreEvent != ScoreEvent.HardBattleLoss)
            && (this.scoreEvent != ScoreEvent.NormalBattleLoss);
    }
}

/// <summary>
/// InitiatorData is a struct, so GetInitiatorData hands out a copy; SetShareCode or
/// SetPlatformUserDisplayName on that copy changes nothing in the save until it is stored back with
/// SetInitiatorData.
/// </summary>
[Serializable]
public struct InitiatorData
{
    [SerializeField] private string shareCode;
    [SerializeField] private string platformUserId;
    [SerializeField] private string platformUserDisplayName;

    public string ShareCode => this.shareCode;
    public string GetPlatformUserId() => this.platformUserId;
    public string GetPlatformUserDisplayName() => this.platformUserDisplayName;

    public void SetShareCode(string shareCode)
    {
        this.shareCode = shareCode;
    }

    public void SetPlatformUserDisplayName(string name)
    {
        this.platformUserDisplayName = name;
    }
}

[Serializable]
public sealed class FeedbackData : BaseSaveData
{
    [SerializeField] private string text;
    [SerializeField] private string networkEnvironment;
    [SerializeField] private bool isGameplayActive;
    [SerializeField] private int ascensionLevel;
    /// <summary>
    /// Stays -1 when Initialize gets no starting conditions.
    /// </summary>
    [SerializeField] private int seed = -1;
    [SerializeField] private string mainClassId;
    [SerializeField] private int mainClassChampionIndex;
    [SerializeField] private int mainClassLevel;
    [SerializeField] private string subclassId;
    [SerializeField] private int subclassChampionIndex;
    [SerializeField] private int subclassLevel;
    [SerializeField] private List<string> errorHashes;
    [SerializeField] private bool isDemo;

    /// <summary>
    /// JsonUtility.ToJson writes every serialized field, including those inherited from
    /// BaseSaveData, so the string carries identity and build data along with the report.
    /// </summary>
    public override string ToString()
    {
        return JsonUtility.ToJson(this);
    }

    /// <summary>
    /// Copies identity and build data into the inherited fields and records the current network
    /// environment from AppManager. Run fields are filled only when startingConditions has a value;
    /// otherwise they keep their defaults, so seed stays -1 and the class ids stay null, which lets
    /// a reader see that no run data was given.
    /// </summary>
    public void Initialize(string platformUserId, string platformUserDisplayName, BuildVersion setBuildVersion, bool isGameplayActive, string saveId, StartingConditions? startingConditions, string feedbackText, List<string> collectedErrorHashes)
    {
        this.buildVersion = setBuildVersion.Copy();
        this.platformUserId = platformUserId;
        this.platformUserDisplayName = platformUserDisplayName;
        this.id = saveId;
        this.text = feedbackText;
        this.errorHashes = collectedErrorHashes;
        this.networkEnvironment = AppManager.EnvironmentConfig.Environment.ToString();
        this.isGameplayActive = isGameplayActive;
        if (startingConditions.HasValue)
        {
            this.ascensionLevel = startingConditions.Value.AscensionLevel;
            this.seed = startingConditions.Value.Seed;
            this.mainClassId = startingConditions.Value.ClassId;
            this.mainClassChampionIndex = startingConditions.Value.MainChampionIndex;
            this.mainClassLevel = startingConditions.Value.ClassLevel;
            this.subclassId = startingConditions.Value.SubclassId;
            this.subclassChampionIndex = startingConditions.Value.SubChampionIndex;
            this.subclassLevel = startingConditions.Value.SubclassLevel;
        }
    }
}

public class ErrorTrackingData : BaseSaveData
{
    [SerializeField] private string source = "Client";
    [SerializeField] private string errorText;
    [SerializeField] private bool isDemo;
    public override string ToString()
    {
        return JsonUtility.ToJson(this);
    }

    /// <summary>
    /// Sets only the build version, user id and error text; every other inherited field keeps its
    /// default, including the GUID id made at creation, and source stays "Client".
    /// </summary>
    public void Initialize(string userId, string errorText, BuildVersion setBuildVersion)
    {
        this.buildVersion = setBuildVersion.Copy();
        this.platformUserId = userId;
        this.errorText = errorText;
    }
}
