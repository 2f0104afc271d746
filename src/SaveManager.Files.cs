/*
 * Loads run and metagame data from save files and writes them back. The loaders look up saved IDs
 * (covenants, mutators, deck cards) in allGameData and drop and log any entry they cannot find.
 * Writes serialize to JSON on the calling thread, then queue the file IO as LoadingScreen tasks
 * that skip the write when the task's IsValidUser check fails. A failed metagame load falls back
 * to the .backup file and then to the .1 archive; after a good load, platforms with the
 * BackupFiles feature rotate numbered archives. Run time comes from a stopwatch minus recorded
 * sleep time, folded into the save data when a full save runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using LansaLix.Platform;
using UnityEngine;
using LogType = LansaLix.Logging.LogType;

public sealed partial class SaveManager : MonoBehaviour, IProvider, IClient
{
    /// <summary>
    /// Rebuilds covenant states from the saved ID list. It walks backward so that RemoveAt on an
    /// unknown ID doesn't shift indices still to be visited. States are therefore appended in
    /// reverse, and the final Reverse restores saved order. Example: IDs [A, B, C] with B unknown
    /// appends C then A, reverses to A, C, and leaves the ID list as [A, C]. Unknown IDs log as
    /// errors in production builds and as warnings otherwise.
    /// </summary>
    private void LoadCovenantsFromFile()
    {
        List<CovenantState> covenants = ActiveSaveData.GetCovenants();
        List<string> covenantIDs = ActiveSaveData.GetCovenantIDs();
        for (int num = covenantIDs.Count - 1; num >= 0; num--)
        {
            string text = covenantIDs[num];
            CovenantData covenantData = allGameData.FindCovenantData(text);
            if (covenantData == null)
            {
                Log.LogAType((CoreUtil.IsProductionBuild() ? LogType.Error : LogType.Warning), LogGroups.Save, "Failed to find covenant while loading save file. Covenant ID: [DDI] " + text);
                // Drops the unresolved ID from the list returned by GetCovenantIDs, so the IDs
                // kept there are the ones that produced a state.
                covenantIDs.RemoveAt(num);
            }
            else
            {
                covenants.Add(new CovenantState(covenantData, mutableRules));
            }
        }
        covenants.Reverse();
    }

    /// <summary>
    /// Uses the same backward scan, removal and reverse as covenant loading, then announces every
    /// loaded mutator through RelicManager.RelicAdded for the Monsters team.
    /// </summary>
    private void LoadMutatorsFromFile()
    {
        List<MutatorState> mutators = ActiveSaveData.GetMutators();
        List<string> mutatorIDs = ActiveSaveData.GetMutatorIDs();
        for (int num = mutatorIDs.Count - 1; num >= 0; num--)
        {
            string text = mutatorIDs[num];
            MutatorData mutatorData = allGameData.FindMutatorData(text);
            if (mutatorData == null)
            {
                Log.LogAType((CoreUtil.IsProductionBuild() ? LogType.Error : LogType.Warning), LogGroups.Save, "Failed to find mutator while loading save file. Mutator ID: [DDI] " + text);
                mutatorIDs.RemoveAt(num);
            }
            else
            {
                mutators.Add(new MutatorState(mutatorData, mutableRules));
            }
        }
        mutators.Reverse();
        // The mutator list is cast once into a RelicState list, and that same full list goes with
        // every dispatch, so each listener sees the whole loaded set alongside the item being
        // added.
        List<RelicState> relics = mutators.Cast<RelicState>().ToList();
        foreach (RelicState item in mutators)
        {
            RelicManager.RelicAdded.Dispatch(relics, item, Team.Type.Monsters, false);
        }
    }

    private void LoadPyreFromFile()
    {
        // The second argument is "random" when the run's starting conditions flag a random pyre
        // heart, and an empty string otherwise.
        SetActiveSavePyreCharacter(ActiveSaveData.GetPyreCharacterId(), ActiveSaveData.GetStartingConditions().IsRandomPyreHeart ? "random" : "");
    }

    /// <summary>
    /// Validates the given deck list in place, walking backward so removals are index-safe. Nothing
    /// is appended, so surviving cards keep their order and no reverse is needed. A card is removed
    /// when its data ID is unknown (logged) or when its own LoadFromFile returns false (not logged
    /// here). Only cards passing both checks get Setup, which always runs after LoadFromFile.
    /// </summary>
    private void LoadDeckFromFile(List<CardState> deckState)
    {
        for (int num = deckState.Count - 1; num >= 0; num--)
        {
            CardState cardState = deckState[num];
            string cardDataID = cardState.GetCardDataID();
            CardData cardData = allGameData.FindCardData(cardDataID);
            if (cardData == null)
            {
                Log.LogAType((CoreUtil.IsProductionBuild() ? LogType.Error : LogType.Warning), LogGroups.Save, "Failed to find card while loading save file. Card ID: [DDI] " + cardDataID);
                deckState.RemoveAt(num);
            }
            else if (!cardState.LoadFromFile(allGameData, this))
            {
                deckState.RemoveAt(num);
            }
            else
            {
                cardState.Setup(cardData, this);
            }
        }
    }

    /// <summary>
    /// The cached event card is optional, and null means there is nothing to restore. Unlike deck
    /// loading, a card that can't be resolved or loaded is neither removed nor logged; it is just
    /// left without Setup.
    /// </summary>
    private void LoadEventCachedCardState()
    {
        CardState cardState = ActiveSaveData.GetEventCachedCardState();
        if (cardState == null)
        {
            return;
        }
        string cardDataID = cardState.GetCardDataID();
        CardData cardData = allGameData.FindCardData(cardDataID);
        if (cardData != null && cardState.LoadFromFile(allGameData, this))
        {
            cardState.Setup(cardData, this);
        }
    }

    /// <summary>
    /// Does nothing when there is no run state; otherwise the run state rebuilds its own map nodes.
    /// </summary>
    private void LoadMapNodesFromFile()
    {
        RunState runState = GetRunState();
        runState?.LoadMapNodesFromFile(allGameData, this);
    }

    /// <summary>
    /// Silently skipped when no save data is active.
    /// </summary>
    private void LoadStoryEventsFromFile()
    {
        ActiveSaveData?.LoadStoryEventsFromFile(allGameData, this);
    }

    private void LoadMerchantGoodsFromFile()
    {
        ActiveSaveData?.LoadMerchantGoodsFromFile(this);
    }

    /// <summary>
    /// Builds the JSON synchronously and hands only the disk write to a background task. A full
    /// save serializes the whole SaveData and keeps the result in LastSavedJson. A replay-only save
    /// skips reserializing and inserts the current replay data into that last full JSON. Exceptions
    /// from this synchronous part go to errorHandler, and the same handler is passed to the task
    /// for failures during the write.
    /// </summary>
    private static void StartWriteSaveFile(SaveRunTypeData saveRunTypeData, bool saveReplayOnly, Action<Exception> errorHandler)
    {
        try
        {
            Log.Assert(AppManager.PlatformServices.HasPlayerID() || !AppManager.PlatformServices.IsPlayerIDNeededForPlay(), LogGroups.Save, "StartWriteSaveFile: No player is signed in");
            SaveData saveData = saveRunTypeData.SaveData;
            string saveFilePath = GetGameSavePath(saveRunTypeData);
            string dataAsJson = string.Empty;
            if (!saveReplayOnly)
            {
                dataAsJson = JsonUtility.ToJson(saveData);
                saveRunTypeData.LastSavedJson.Set(dataAsJson);
            }
            else
            {
                dataAsJson = saveData.GetReplayData().InsertIntoSaveDataJson(saveRunTypeData.LastSavedJson);
            }
            // An empty result writes nothing. The log records whether LastSavedJson was valid,
            // since replay-only saves build on it.
            if (string.IsNullOrEmpty(dataAsJson))
            {
                Log.Error(LogGroups.Engine, $"Failed to save game: {Path.GetFileName(saveFilePath)}, saveReplayOnly {saveReplayOnly}, lastSavedJson {saveRunTypeData.LastSavedJson.IsValid()}");
            }
            else
            {
                // The lambda captures the path and JSON computed above, so the task writes this
                // snapshot even if the save data changes before it runs. The task is tagged with
                // the player's platform ID taken at queue time.
                LoadingScreen.AddTask(new SaveDataFileTask(async (SaveDataFileTaskBase loadingTask) => await WriteSaveFileAsync(loadingTask, saveFilePath, dataAsJson), LoadingScreen.DisplayStyle.Background, "WriteSaveFile-" + Path.GetFileName(saveFilePath), AppManager.PlatformServices.GetPlayerUniquePlatformID(), logErrorOnSaveDataNotDisplayed: true, 2, errorHandler));
            }
        }
        catch (Exception obj)
        {
            errorHandler?.Invoke(obj);
        }
    }

    /// <summary>
    /// When the task's IsValidUser check fails, returns without writing and without raising an
    /// error.
    /// </summary>
    private static async Task WriteSaveFileAsync(SaveDataFileTaskBase loadingTask, string saveFilePath, string dataAsJson)
    {
        if (loadingTask.IsValidUser())
        {
            await SaveDataIO.WriteAllTextWithCacheAndBackup(saveFilePath, dataAsJson);
        }
    }

    /// <summary>
    /// Preview mode refuses to save and logs an error. In undo mode, replay-only saves are dropped
    /// silently. A full save first folds elapsed run time into the save data, recomputes the score
    /// and records the dev-cheat flag. With writeToFile false, only those in-memory updates happen.
    /// Nothing happens without active save data.
    /// </summary>
    public void Save(bool writeToFile = true, bool saveReplayOnly = false)
    {
        if (PreviewMode)
        {
            Log.Error(LogGroups.Engine, "Calling Save from preview mode");
            return;
        }
        if (IsInUndoMode & saveReplayOnly)
        {
            return;
        }
        if (ActiveSaveData != null)
        {
            if (!saveReplayOnly)
            {
                // Must run before serializing so the written run time includes time since the last
                // save. It also restarts the stopwatch, so back-to-back saves don't count the same
                // interval twice.
                UpdateRunTimeAccumulator(ActiveSaveData);
                ActiveSaveData.SetScore(ActiveSaveData.GetScore(GetBalanceData(), IsEndlessRun));
                ActiveSaveData.SetWasDevCheatUsed(WasDevCheatUsed);
            }
            if (writeToFile)
            {
                StartWriteSaveFile(ActiveSaveRunTypeData, saveReplayOnly, delegate(Exception ex)
                {
                    LogFileIOError(ex, saveErrorTextKey, GetGameSavePath(ActiveSaveRunTypeData.Filename));
                });
            }
        }
    }

    /// <summary>
    /// Takes the elapsed time off the accumulator without applying it to ActiveSaveData (null is
    /// passed). It then queues a task that reloads the save file from disk, adds that time, and
    /// writes the file back, so other saved fields stay as they are on disk. runTimeElapsed is
    /// fixed now; ActiveSavePath is read when the task runs.
    /// </summary>
    public void StartSaveRunTimeOnly()
    {
        Log.Assert(AppManager.PlatformServices.HasPlayerID() || !AppManager.PlatformServices.IsPlayerIDNeededForPlay(), LogGroups.Save, "StartSaveRunTimeOnly: No player is signed in");
        TimeSpan runTimeElapsed = UpdateRunTimeAccumulator(null);
        LoadingScreen.AddTask(new SaveDataFileTask(async (SaveDataFileTaskBase loadingTask) => await SaveRunTimeOnlyAsync(loadingTask, ActiveSavePath, runTimeElapsed), LoadingScreen.DisplayStyle.Background, "SaveRunTimeOnly", AppManager.PlatformServices.GetPlayerUniquePlatformID(), logErrorOnSaveDataNotDisplayed: true, 0, delegate(Exception ex)
        {
            LogFileIOError(ex, saveErrorTextKey, ActiveSavePath);
        }));
    }

    /// <summary>
    /// Loads with upgrading disabled. A null load result means nothing is written. Write failures
    /// are logged here rather than passed to the task's handler.
    /// </summary>
    private async Task SaveRunTimeOnlyAsync(SaveDataFileTaskBase loadingTask, string saveFilePath, TimeSpan runTimeElapsed)
    {
        if (!loadingTask.IsValidUser())
        {
            return;
        }
        SaveData saveData = await LoadSaveFileAsync(saveFilePath, allowUpgrading: false);
        if (saveData != null)
        {
            Log.Info(LogGroups.Save, "Saving run time only");
            saveData.UpdateRunTime(runTimeElapsed);
            try
            {
                string saveJson = JsonUtility.ToJson(saveData);
                await WriteSaveFileAsync(loadingTask, saveFilePath, saveJson);
            }
            catch (Exception e)
            {
                LogFileIOError(e, saveErrorTextKey, saveFilePath);
            }
        }
    }

    /// <summary>
    /// Adds the saved run time and the live stopwatch time, then subtracts pending sleep time.
    /// Example: 10 minutes saved, stopwatch at 3 minutes and 1 minute of sleep gives 12 minutes.
    /// </summary>
    public TimeSpan GetLatestRunTime()
    {
        TimeSpan accumulatedTime = ActiveSaveData?.GetRunTime() ?? TimeSpan.Zero;
        TimeSpan liveAccumulatedTime = (IsRunTimeAccumulating() ? runTimeAccumulator.Elapsed : TimeSpan.Zero);
        return accumulatedTime + liveAccumulatedTime - runTimeSleepTimeToSubstract;
    }

    /// <summary>
    /// Loading shows a spinner, unlike the background-style save tasks. Failures are logged against
    /// the metagame path for fileName.
    /// </summary>
    public void StartLoadingMetagame(string fileName = "metagameSave")
    {
        Log.Assert(AppManager.PlatformServices.HasPlayerID() || !AppManager.PlatformServices.IsPlayerIDNeededForPlay(), LogGroups.Save, "StartLoadingMetagame: No player is signed in");
        LoadingScreen.AddTask(new SaveDataFileTask(async (SaveDataFileTaskBase loadingTask) => await LoadMetagameAsync(loadingTask, fileName), LoadingScreen.DisplayStyle.Spinner, "LoadMetagame", AppManager.PlatformServices.GetPlayerUniquePlatformID(), logErrorOnSaveDataNotDisplayed: false, 2, delegate(Exception ex)
        {
            LogFileIOError(ex, saveErrorTextKey, GetMetagameSavePath(fileName));
        }));
    }

    /// <summary>
    /// Loads the metagame from fileName, with backup fallback and archive rotation where supported.
    /// It then rebuilds share-run saves from the recent sharecodes and signals completion.
    /// </summary>
    private async Task LoadMetagameAsync(SaveDataFileTaskBase loadingTask, string fileName)
    {
        if (!loadingTask.IsValidUser())
        {
            return;
        }
        await CreateGameSaveDirectoryAsync();
        string loadPath = GetMetagameSavePath(fileName);
        // Without backup-file support there is no fallback, so a failure of this load is logged at
        // exception level; with backups it logs as a warning because fallbacks follow.
        bool loadedSuccessfully = await LoadMetagameFromPath(loadPath, allowErrors: !platformServices.SupportsFeature(PlatformFeature.BackupFiles));
        if (platformServices.SupportsFeature(PlatformFeature.BackupFiles))
        {
            if (loadedSuccessfully)
            {
                // Rotation deletes the oldest archive, shifts each .N-1 to .N, then copies the
                // main file to .1. Example with MetagameArchiveCount 3: delete .3, move .2 to .3,
                // move .1 to .2, copy main to .1.
                if (LoadMetagameAsync_ShouldSaveBackup(loadPath))
                {
                    Log.Info(LogGroups.Engine, "LoadMetagameAsync: Saving metagame backup");
                    try
                    {
                        // Delete and move failures, such as an archive slot that doesn't exist
                        // yet, are ignored so rotation continues. The final copy is not guarded,
                        // so its failure propagates out of this method.
                        await SaveDataIO.FileDelete(loadPath + string.Format(".{0}", MetagameArchiveCount));
                    }
                    catch
                    {
                    }
                    for (int num = MetagameArchiveCount; num > 1; num--)
                    {
                        try
                        {
                            await SaveDataIO.FileMove(loadPath + string.Format(".{0}", num - 1), loadPath + string.Format(".{0}", num));
                        }
                        catch
                        {
                        }
                    }
                    await SaveDataIO.FileCopy(loadPath, loadPath + ".1");
                }
                // The .max file keeps the largest metagame file seen, replaced only when the
                // current file is bigger.
                string backupMaxSizeFilePath = loadPath + ".max";
                if (LoadMetagameAsync_ShouldSaveMaxSizeBackup(loadPath, backupMaxSizeFilePath))
                {
                    Log.Info(LogGroups.Engine, "LoadMetagameAsync: Saving metagame max size backup");
                    await SaveDataIO.FileCopy(loadPath, backupMaxSizeFilePath);
                }
            }
            else
            {
                Log.Info(LogGroups.Save, "Failed to load metagame: " + fileName + ".  Attempting to load backup.");
                string backupPath = loadPath + ".backup";
                // The .backup attempt logs failures as warnings because one more fallback follows.
                loadedSuccessfully = await LoadMetagameFromPath(backupPath, allowErrors: false);
                if (loadedSuccessfully)
                {
                    Log.Info(LogGroups.Save, "Succeeded in loading backup metagame.");
                }
                else
                {
                    Log.Info(LogGroups.Save, "Failed to load backup metagame. Attempting to load backup of backup.");
                    backupPath = loadPath + ".1";
                    // Last fallback: allowErrors is true, so a failure here logs at exception
                    // level and can send feedback with the file.
                    loadedSuccessfully = await LoadMetagameFromPath(backupPath, allowErrors: true);
                    if (loadedSuccessfully)
                    {
                        Log.Info(LogGroups.Save, "Succeeded in loading backup of backup metagame.");
                    }
                    else
                    {
                        Log.Info(LogGroups.Save, "Failed to load backup of backup metagame.");
                    }
                }
            }
        }
        // These steps run even when every load failed. They then act on the current
        // metagameSaveData, which a failed load never replaces.
        SetMetagameForPaxDemo();
        sharecodeSaves.Clear();
        // Walks the recent sharecodes from last to first, registering a share-run save for each
        // and starting its load. The clear beforehand keeps a repeated load from duplicating
        // entries.
        for (int num2 = metagameSaveData.GetRecentSharecodes().Count - 1; num2 >= 0; num2--)
        {
            string sharecode = metagameSaveData.GetRecentSharecodes()[num2];
            sharecodeSaves.Add(new SaveRunTypeData(GetShareRunFilename(sharecode)));
            StartLoadOrReset(RunType.Share, sharecode);
        }
        // Set only after everything above. StartSavingMetagame refuses to save before this, so the
        // file can't be overwritten before it has been read.
        hasLoadedMetagame = true;
        metagameSaveDataLoadedSignal.Dispatch();
    }

    /// <summary>
    /// Builds that are neither Steam nor editor always rotate. Steam and editor builds rotate only
    /// when the main file exists, and .1 is missing or the main file was written more than an hour
    /// after .1. Example: 90 minutes newer rotates; 30 minutes newer doesn't.
    /// </summary>
    private bool LoadMetagameAsync_ShouldSaveBackup(string metagameFilePath)
    {
        if (!CoreUtil.IsSteamBuild() && !CoreUtil.IsEditor())
        {
            return true;
        }
        FileInfo fileInfo = new FileInfo(metagameFilePath);
        FileInfo fileInfo2 = new FileInfo(metagameFilePath + ".1");
        if (!fileInfo.Exists)
        {
            return false;
        }
        if (!fileInfo2.Exists)
        {
            return true;
        }
        TimeSpan timeSpan = fileInfo.LastWriteTime - fileInfo2.LastWriteTime;
        return timeSpan.TotalHours > 1.0;
    }

    /// <summary>
    /// Only Steam and editor builds keep a .max copy. It is made when the main file exists and .max
    /// is missing or smaller in bytes than the main file.
    /// </summary>
    private bool LoadMetagameAsync_ShouldSaveMaxSizeBackup(string metagameFilePath, string backupMaxSizeFilePath)
    {
        if (!CoreUtil.IsSteamBuild() && !CoreUtil.IsEditor())
        {
            return false;
        }
        FileInfo fileInfo = new FileInfo(metagameFilePath);
        FileInfo fileInfo2 = new FileInfo(backupMaxSizeFilePath);
        if (!fileInfo.Exists)
        {
            return false;
        }
        if (!fileInfo2.Exists)
        {
            return true;
        }
        return fileInfo.Length > fileInfo2.Length;
    }

    /// <summary>
    /// Returns true only when the file exists, is not blank, and deserializes to a nonzero
    /// saveVersion. A missing file returns false without logging. Exceptions copy the file to
    /// .corrupted for inspection and are logged, never rethrown.
    /// </summary>
    private async Task<bool> LoadMetagameFromPath(string saveFilePath, bool allowErrors)
    {
        LogType errorLogType = (allowErrors ? LogType.Exception : LogType.Warning);
        try
        {
            if (await SaveDataIO.FileExists(saveFilePath))
            {
                string metagameAsJson = await SaveDataIO.ReadAllText(saveFilePath);
                if (string.IsNullOrWhiteSpace(metagameAsJson))
                {
                    Log.LogAType(errorLogType, LogGroups.Save, "LoadMetagameFromPath: Failed to load " + saveFilePath + " because the file is empty");
                    return false;
                }
                MetagameSaveData metagameSaveData = new MetagameSaveData();
                JsonUtility.FromJsonOverwrite(metagameAsJson, metagameSaveData);
                // A saveVersion of 0 after the overwrite is treated as empty or invalid JSON.
                if (metagameSaveData.saveVersion == 0)
                {
                    Log.LogAType(errorLogType, LogGroups.Save, "LoadMetagameFromPath: Failed to load metagameSave from " + saveFilePath + " - JSON was empty or invalid.");
                    return false;
                }
                // Replaced only after validation, so a failed attempt leaves the previous instance
                // in place.
                this.metagameSaveData = metagameSaveData;
                // 68 is the version SaveMetagameImpl_ stamps on every write. Files with any other
                // version lose their recent sharecodes and get max ascension raised once if it is
                // below 1.
                if (this.metagameSaveData.saveVersion != 68)
                {
                    this.metagameSaveData.GetRecentSharecodes().Clear();
                    if (this.metagameSaveData.GetMaxAscensionLevel() < 1)
                    {
                        this.metagameSaveData.IncreaseMaxAscensionLevel();
                    }
                }
                // These cleanup steps run on every successful load, whatever the version.
                this.metagameSaveData.DedupeRunStats(IsEndlessRun);
                this.metagameSaveData.CleanupUnlockedMasteryCriteria(allGameData);
                this.metagameSaveData.UnlockInitialRoomCosmetics(this);
                RefreshEquippedRoomCosmetics();
                return true;
            }
        }
        catch (Exception ex)
        {
            try
            {
                // The .corrupted copy is made only if the file still exists. Feedback is sent only
                // when allowErrors is set.
                if (await SaveDataIO.FileExists(saveFilePath))
                {
                    await SaveDataIO.FileCopy(saveFilePath, saveFilePath + ".corrupted");
                    Log.LogAType(errorLogType, LogGroups.Save, "LoadMetagameFromPath: Failed to load " + saveFilePath + " due to file system exception. Creating .corrupted file for devs.");
                    if (allowErrors)
                    {
                        SendFeedback("FAILED METAGAME - the attached metagame failed to load.", saveFilePath);
                    }
                }
            }
            catch (Exception e)
            {
                LogFileIOError(e, saveErrorTextKey, "", allowErrors);
            }
            // The original exception is logged whether or not the .corrupted copy succeeded.
            LogFileIOError(ex, saveErrorTextKey, "", allowErrors);
        }
        return false;
    }

    /// <summary>
    /// Does nothing without metagame data, and refuses before a load has finished. HandleSaved runs
    /// right after the write is queued, before the write has happened.
    /// </summary>
    public void StartSavingMetagame()
    {
        if (metagameSaveData == null)
        {
            return;
        }
        if (!hasLoadedMetagame)
        {
            Log.Warning(LogGroups.Save, "StartSavingMetagame: Skipping save because metagame hasn't been loaded yet");
            return;
        }
        Log.Assert(AppManager.PlatformServices.HasPlayerID() || !AppManager.PlatformServices.IsPlayerIDNeededForPlay(), LogGroups.Save, "StartSavingMetagame: No player is signed in");
        SaveMetagameImpl_();
        metagameSaveData.HandleSaved();
    }

    /// <summary>
    /// Stamps the version before serializing so the next load skips the version branch. The JSON is
    /// taken now and always goes to the fixed name "metagameSave".
    /// </summary>
    private void SaveMetagameImpl_()
    {
        metagameSaveData.saveVersion = 68;
        string dataAsJson = JsonUtility.ToJson(metagameSaveData);
        LoadingScreen.AddTask(new SaveDataFileTask(async (SaveDataFileTaskBase loadingTask) => await SaveMetagameAsync(loadingTask, dataAsJson, "metagameSave"), LoadingScreen.DisplayStyle.Background, "SaveMetagame", AppManager.PlatformServices.GetPlayerUniquePlatformID(), logErrorOnSaveDataNotDisplayed: true, 2, delegate(Exception ex)
        {
            LogFileIOError(ex, saveErrorTextKey, GetMetagameSavePath("metagameSave"));
        }));
    }

    /// <summary>
    /// Queues a background task that flushes SaveDataIO's write cache; failures are logged by the
    /// helper and by the task handler.
    /// </summary>
    private void AddFlushPendingQueuedWritesTask()
    {
        LoadingScreen.AddTask(new SaveDataFileTask(async (SaveDataFileTaskBase loadingTask) => await FlushPendingQueuedWritesAsync(), LoadingScreen.DisplayStyle.Background, "FlushPendingQueuedWrites", AppManager.PlatformServices.GetPlayerUniquePlatformID(), logErrorOnSaveDataNotDisplayed: true, 0, delegate(Exception ex)
        {
            LogFileIOError(ex, saveErrorTextKey);
        }));
    }

    private async Task FlushPendingQueuedWritesAsync()
    {
        try
        {
            await SaveDataIO.FlushWriteCache();
        }
        catch (Exception e)
        {
            LogFileIOError(e, saveErrorTextKey);
        }
    }

    /// <summary>
    /// Skips the write when the task's IsValidUser check fails or metagameSaveData is null when the
    /// task runs. Write errors are logged, not thrown.
    /// </summary>
    public async Task SaveMetagameAsync(SaveDataFileTaskBase loadingTask, string dataAsJson, string fileName)
    {
        if (!loadingTask.IsValidUser())
        {
            return;
        }
        string saveFilePath = GetMetagameSavePath(fileName);
        if (metagameSaveData != null)
        {
            try
            {
                await SaveDataIO.WriteAllTextWithBackup(saveFilePath, dataAsJson);
            }
            catch (Exception e)
            {
                LogFileIOError(e, saveErrorTextKey, saveFilePath);
            }
        }
    }

    public bool IsRunTimeAccumulating()
    {
        return runTimeAccumulator.IsRunning;
    }

    /// <summary>
    /// When the stopwatch is running, takes elapsed time minus sleep time, clamps it at zero, adds
    /// it to saveData if given, and restarts (which also clears sleep time). Returns the credited
    /// amount, or zero when the stopwatch is stopped, in which case nothing is restarted. Example:
    /// 5 minutes elapsed with 7 of sleep credits 0, not -2.
    /// </summary>
    private TimeSpan UpdateRunTimeAccumulator(SaveData saveData)
    {
        TimeSpan timeSpan = TimeSpan.Zero;
        if (IsRunTimeAccumulating())
        {
            timeSpan = runTimeAccumulator.Elapsed - runTimeSleepTimeToSubstract;
            if (timeSpan < TimeSpan.Zero)
            {
                timeSpan = TimeSpan.Zero;
            }
            saveData?.UpdateRunTime(timeSpan);
            RestartRunTimeAccumulator();
        }
        return timeSpan;
    }

    /// <summary>
    /// Zero or negative amounts are ignored, so the deduction only grows until a restart or reset.
    /// </summary>
    public void SubtractSleepTime(TimeSpan timeToSubstract)
    {
        if (timeToSubstract > TimeSpan.Zero)
        {
            runTimeSleepTimeToSubstract += timeToSubstract;
        }
    }

    /// <summary>
    /// Restart keeps timing from zero; Reset below stops the stopwatch, so IsRunTimeAccumulating
    /// returns false until a restart.
    /// </summary>
    public void RestartRunTimeAccumulator()
    {
        runTimeAccumulator.Restart();
        runTimeSleepTimeToSubstract = TimeSpan.Zero;
    }

    public void ResetRunTimeAccumulator()
    {
        runTimeAccumulator.Reset();
        runTimeSleepTimeToSubstract = TimeSpan.Zero;
    }

    public TimeSpan GetRunTime()
    {
        return ActiveSaveData?.GetRunTime() ?? TimeSpan.Zero;
    }

    /// <summary>
    /// Clears the generated rewards, then rebuilds them from the three JSON lists in card, relic,
    /// enhancer order.
    /// </summary>
    private void LoadGeneratedGrantableRewards()
    {
        allGameData.ClearGeneratedGrantableRewards();
        ActiveSaveData.GetGrantableCardRewards();
        ActiveSaveData.GetGrantableRelicRewards();
        ActiveSaveData.GetGrantableEnhancerRewards();
        foreach (string grantableCardReward in ActiveSaveData.GetGrantableCardRewards())
        {
            InnerLoadGeneratedGrantableReward<CardRewardData>(grantableCardReward);
        }
        foreach (string grantableRelicReward in ActiveSaveData.GetGrantableRelicRewards())
        {
            InnerLoadGeneratedGrantableReward<RelicRewardData>(grantableRelicReward);
        }
        foreach (string grantableEnhancerReward in ActiveSaveData.GetGrantableEnhancerRewards())
        {
            InnerLoadGeneratedGrantableReward<EnhancerRewardData>(grantableEnhancerReward);
        }
    }

    /// <summary>
    /// Each reward is a new ScriptableObject filled from JSON. Its references are resolved through
    /// LoadFromFile before it is registered.
    /// </summary>
    private void InnerLoadGeneratedGrantableReward<T>(string reward) where T : GrantableRewardData, IGrantableDataFromFileLoadable
    {
        T val = ScriptableObject.CreateInstance<T>();
        JsonUtility.FromJsonOverwrite(reward, val);
        val.LoadFromFile(allGameData, this);
        allGameData.AddGeneratedGrantableReward(val);
    }

    /// <summary>
    /// Records the reward in the save data as well as allGameData, so LoadGeneratedGrantableRewards
    /// restores it after a reload.
    /// </summary>
    public void SaveGeneratedGrantableReward<T>(T data) where T : GrantableRewardData, IGrantableDataFromFileLoadable
    {
        ActiveSaveData.SaveGeneratedGrantableReward(data);
        allGameData.AddGeneratedGrantableReward(data);
    }

    public MapNodeBucket GetMapNodeBucket(string id)
    {
        return GetRunState().GetMapNodeBucket(id);
    }

    public void AddMapNodeBucket(string id, MapNodeBucket bucket)
    {
        GetRunState().AddMapNodeBucket(id, bucket);
    }

    public TrialData GetTrialData(bool onlyIfEnabled = true)
    {
        return ActiveSaveData.GetTrialData(GetAllGameData(), onlyIfEnabled);
    }

    public bool GetTrialEnabled()
    {
        return ActiveSaveData.GetTrialEnabled();
    }

    /// <summary>
    /// Returns null when the save data has no trial data.
    /// </summary>
    public RelicData GetTrialSin()
    {
        return ActiveSaveData.GetTrialData(GetAllGameData())?.Sin;
    }

    /// <summary>
    /// Returns null without trial data. previousRewards and the current trial info go to the
    /// trial's own reward choice.
    /// </summary>
    public GrantableRewardData GetTrialReward(List<GrantableRewardData> previousRewards)
    {
        return ActiveSaveData.GetTrialData(GetAllGameData())?.GetReward(previousRewards, this, ActiveSaveData.CurrentTrialInfo);
    }

    public void SetTrialEnabled(bool enabled)
    {
        ActiveSaveData.SetTrialEnabled(enabled);
    }

    public bool IsTitanTrialEnabled()
    {
        return ActiveSaveData.IsTitanTrialEnabled();
    }

    public void SetTitanTrialEnabled(bool enabled)
    {
        ActiveSaveData.SetTitanTrialEnabled(enabled);
    }

    public TrialInfo GetCurrentActiveTrialInfo()
    {
        return ActiveSaveData.CurrentTrialInfo;
    }

    private TrialData GetRandomTrialDataFromList(TrialDataList trialDataList, AllGameData allGameData)
    {
        return ActiveSaveData.GetRandomTrialDataFromList(trialDataList, allGameData);
    }

    /// <summary>
    /// Always null outside endless runs.
    /// </summary>
    public RelicData GetEndlessScalingSins()
    {
        if (!IsEndlessRun)
        {
            return null;
        }
        return GetBalanceData().GetEndlessScalingSins();
    }

    /// <summary>
    /// Returns null without an active save; otherwise a new ScriptableObject filled from run data,
    /// metagame data and balance data.
    /// </summary>
    public RunAggregateData CreateRunAggregateData()
    {
        if (ActiveSaveData != null)
        {
            RunAggregateData runAggregateData = ScriptableObject.CreateInstance<RunAggregateData>();
            runAggregateData.ResetData(ActiveSaveData, metagameSaveData, allGameData.GetBalanceData());
            return runAggregateData;
        }
        return null;
    }

    public PreferencesManager GetPreferencesManager()
    {
        return preferencesManager;
    }

    public bool GetCameraShakeEnabled()
    {
        return preferencesManager.CameraShakeEnabled;
    }

    /// <summary>
    /// Battle preview is off in undo mode or when any mutator carries the room-preview-disabling
    /// effect.
    /// </summary>
    public bool GetBattlePreviewEnabled()
    {
        if (IsInUndoMode)
        {
            return false;
        }
        foreach (MutatorState mutator in GetMutators())
        {
            if (mutator.HasEffectOfType<RelicEffectDisableRoomPreview>())
            {
                return false;
            }
        }
        return true;
    }

    public bool IsUndoDisabledByMutator()
    {
        return GetMutatorDisablingUndo() != null;
    }

    /// <summary>
    /// Returns the first matching mutator in GetMutators order, or null.
    /// </summary>
    public MutatorState GetMutatorDisablingUndo()
    {
        foreach (MutatorState mutator in GetMutators())
        {
            if (mutator.HasEffectOfType<RelicEffectDisableUndo>())
            {
                return mutator;
            }
        }
        return null;
    }

    /// <summary>
    /// Only stores the two values in fields.
    /// </summary>
    public void SetWavesCleared(int turns, int total)
    {
        turnsLasted = turns;
        totalWaves = total;
    }
}
