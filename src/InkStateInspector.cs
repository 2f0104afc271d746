/*
 * Exposes game state to an Ink story as external functions, and feeds text set by the story back
 * into localization. BindInkMethods registers each function after unbinding any earlier one of the
 * same name, so it can be run again on the same story. Initialize must supply the save and relic
 * managers before the story calls any function that uses them, because most of them dereference
 * those fields directly. Ink scripts store strings through SetTextInsertion. LocalizeText then
 * passes this object as the localization context, so inkinsert: parameters resolve from that
 * store. Argument checks log an error and return a fallback value.
 */
using UnityEngine;
using System.Collections.Generic;
using Ink.Runtime;
using System.Linq;
using static SaveData;
using System.Text.RegularExpressions;
using System;
using LansaLix.Logging;

/// <summary>
/// Implements ILocalizationParameterContext so that localized strings can resolve inkinsert:
/// parameters from text the story has set.
/// </summary>
public class InkStateInspector : ILocalizationParameterContext
{
    private InkStateData _stateData;
    /// <summary>
    /// Named card filters that CardsAvailableWithFilter searches by exact name. This is the list
    /// passed to the constructor itself.
    /// </summary>
    private List<CardUpgradeMaskData> _filters;
    /// <summary>
    /// Merge rewards that CardsAvailableForMerge looks up by their name field.
    /// </summary>
    private List<SpellMergeRewardData> _spellMergeRewards;
    /// <summary>
    /// Keys are stored lowercased so they match the lowercased tags in ParseLocalizationParameter.
    /// </summary>
    private readonly Dictionary<string, string> _insertionText;
    /// <summary>
    /// Assigned only by Initialize. Only the class name, class id and subclass id getters use
    /// null-conditional access on it; every other function dereferences it directly.
    /// </summary>
    private SaveManager _saveManager;
    private RelicManager _relicManager;

    /// <summary>
    /// Names under which the Ink story calls each bound function, so renaming one requires the same
    /// change in the ink scripts.
    /// </summary>
    private const string GET_CLASS_FUNCTION_NAME = "GetClassName";
    private const string GET_CLASS_ID_FUNCTION_NAME = "GetClassId";
    private const string GET_SUBCLASS_ID_FUNCTION_NAME = "GetSubClassId";
    private const string GET_CHAMPION_FUNCTION_NAME = "GetChampionName";
    private const string HAS_ITEM_FUNCTION_NAME = "HasItem";
    private const string GET_ITEM_COUNT_FUNCTION_NAME = "GetItemCount";
    private const string GET_ARTIFACT_COUNT = "GetArtifactCount";
    private const string GET_NONBOSS_ARTIFACT_COUNT = "GetNonBossGivenArtifactCount";
    private const string GET_CURRENT_HEALTH_NAME = "GetTrainHealth";
    private const string GET_CURRENT_GOLD_NAME = "GetGold";
    private const string CARDS_AVAILABLE_WITH_FILTER = "CardsAvailableWithFilter";
    private const string CARDS_AVAILABLE_WITH_FILTER_MIN_COUNT = "CardsAvailableWithFilterMinCount";
    private const string CARDS_AVAILABLE_FOR_MERGE = "CardsAvailableForMerge";
    private const string LOCALIZE_COMMAS = "LocalizeCommas";
    private const string LOCALIZE_TEXT = "LocalizeText";
    private const string SET_TEXT_INSERTION = "SetTextInsertion";
    private const string IS_CLASS_UNLOCKED = "IsClassUnlocked";
    private const string NUM_CLASSES_UNLOCKED = "GetNumClassesUnlocked";

    public InkStateInspector( List<CardUpgradeMaskData> filters, List<SpellMergeRewardData> spellMergeRewards )
    {
        _stateData = new InkStateData();

        _filters = filters;
        _spellMergeRewards = spellMergeRewards;
        _insertionText = new Dictionary<string, string>();
    }

    /// <summary>
    /// The class and champion getters take no arguments and use the typed Func binding. The rest
    /// receive raw object arrays through the general binding and check those arrays themselves.
    /// </summary>
    public void BindInkMethods( Story inkStory )
    {
        BindInkMethodOnce( inkStory, GET_CLASS_FUNCTION_NAME, GetClassName );
        BindInkMethodOnce( inkStory, GET_CLASS_ID_FUNCTION_NAME, GetClassId );
        BindInkMethodOnce( inkStory, GET_SUBCLASS_ID_FUNCTION_NAME, GetSubclassId );
        BindInkMethodOnce( inkStory, GET_CHAMPION_FUNCTION_NAME, GetChampionName );
        BindInkMethodOnceGeneral( inkStory, HAS_ITEM_FUNCTION_NAME, HasItem );
        BindInkMethodOnceGeneral( inkStory, GET_ITEM_COUNT_FUNCTION_NAME, GetItemCount );
        BindInkMethodOnceGeneral(inkStory, GET_CURRENT_HEALTH_NAME, GetCurrentTrainHealth);
        BindInkMethodOnceGeneral(inkStory, GET_ARTIFACT_COUNT, GetArtifactCount);
        BindInkMethodOnceGeneral(inkStory, GET_NONBOSS_ARTIFACT_COUNT, GetNonBossGivenArtifactCount);
        BindInkMethodOnceGeneral(inkStory, GET_CURRENT_GOLD_NAME, GetCurrentGold);
        BindInkMethodOnceGeneral(inkStory, CARDS_AVAILABLE_WITH_FILTER, CardsAvailableWithFilter);
        BindInkMethodOnceGeneral(inkStory, CARDS_AVAILABLE_WITH_FILTER_MIN_COUNT, CardsAvailableWithFilterMinCount);
        BindInkMethodOnceGeneral(inkStory, CARDS_AVAILABLE_FOR_MERGE, CardsAvailableForMerge);
        BindInkMethodOnceGeneral(inkStory, LOCALIZE_COMMAS, LocalizeCommas);
        BindInkMethodOnceGeneral(inkStory, LOCALIZE_TEXT, LocalizeText);
        BindInkMethodOnceGeneral(inkStory, SET_TEXT_INSERTION, SetTextInsertion);
        BindInkMethodOnceGeneral(inkStory, IS_CLASS_UNLOCKED, IsClassUnlocked);
        BindInkMethodOnceGeneral(inkStory, NUM_CLASSES_UNLOCKED, GetNumClassesUnlocked);
    }

    /// <summary>
    /// The bound methods read these fields at call time, so binding may happen before this call,
    /// but story evaluation must not.
    /// </summary>
    public void Initialize( SaveManager saveManager, RelicManager relicManager )
    {
        _saveManager = saveManager;
        _relicManager = relicManager;
    }

    /// <summary>
    /// Clears only the state data; the insertion text and the story bindings stay as they are.
    /// </summary>
    public void Reset()
    {
        _stateData.Reset();
    }

    /// <summary>
    /// Unbinding first means that binding the same name again on a story that already has it does
    /// not conflict with the earlier binding.
    /// </summary>
    private void BindInkMethodOnce(Story inkStory, string funcName, Func<object> func)
    {
        inkStory.TryUnbindExternalFunction(funcName);
        inkStory.BindExternalFunction(funcName, func);
    }

    private void BindInkMethodOnceGeneral(Story inkStory, string funcName, Story.ExternalFunction func)
    {
        inkStory.TryUnbindExternalFunction(funcName);
        inkStory.BindExternalFunctionGeneral(funcName, func);
    }

    /// <summary>
    /// Returns a placeholder when the save manager, the main class or its title is null.
    /// </summary>
    private string GetClassName()
    {
        return _saveManager?.GetMainClass()?.GetTitle() ?? "NO_CLASS_NAME";
    }

    private string GetChampionName()
    {
        // Unlike the class getters, this dereferences the save manager and the champion data
        // directly, and only a null name gets the placeholder.
        return _saveManager.GetMainChampionData().championCardData.GetName() ?? "NO_CHAMPION_NAME";
    }

    private string GetClassId()
    {
        return _saveManager?.GetMainClass()?.GetStoryID() ?? "NO_CLASS_ID";
    }

    private string GetSubclassId()
    {
        // Uses the same placeholder as GetClassId, so the story cannot use this value to tell a
        // missing subclass from a missing main class.
        return _saveManager?.GetSubClass()?.GetStoryID() ?? "NO_CLASS_ID";
    }

    private object HasItem(object[] args)
    {
        // Checks the arguments separately so the logged error names HasItem, then reuses the
        // count. For example, a relic count of 2 gives true.
        if (args == null || args.Length < 1 || args[0].GetType() != typeof(string))
        {
            Log.Error(LogGroups.Ink, $"Could not perform function {nameof(HasItem)} with arguments: {args}", methodName: HAS_ITEM_FUNCTION_NAME);
            return false;
        }
        return (int)GetItemCount(args) > 0;
    }

    private object GetItemCount(object[] args)
    {
        if (args == null || args.Length < 1 || args[0].GetType() != typeof(string))
        {
            Log.Error(LogGroups.Ink, $"Could not perform function {nameof(GetItemCount)} with arguments: {args}", methodName: GET_ITEM_COUNT_FUNCTION_NAME);
            return 0;
        }

        var count = 0;
        // Relics are checked first. A name with a positive relic count returns that count alone,
        // and the card count is never read.
        count = _saveManager.GetRelicCount((string)args[0]);
        if (count > 0)
        {
            return count;
        }

        // Reached only when the relic count is 0. For example, 0 relics and 3 cards gives 3.
        count = _saveManager.GetCardCount((string)args[0]);
        return count;
    }
    private object GetCurrentTrainHealth(object[] args)
    {
        // Any fragile pyre status effect makes the story see a health of 1, whatever tower HP is
        // stored.
        if(_relicManager.GetPyreStatusEffectCount( "fragile" ) > 0)
        {
            return 1;
        }
        return _saveManager.GetTowerHP();
    }

    private object GetArtifactCount(object[] args)
    {
        // Includes boss-given relics, unlike GetNonBossGivenArtifactCount.
        return _saveManager.GetCollectedRelics().Count;
    }

    private object GetNonBossGivenArtifactCount(object[] args)
    {
        // Counts the collected relics whose IsBossGivenRelic is false. For example, 5 collected
        // with 2 boss-given gives 3.
        var nbgArtifactCount = 0;
        foreach (var relic in _saveManager.GetCollectedRelics())
        {
            if (!relic.IsBossGivenRelic())
            {
                ++nbgArtifactCount;
            }
        }
        return nbgArtifactCount;
    }

    private object GetCurrentGold(object[] args)
    {
        return _saveManager.GetGold();
    }

    /// <summary>
    /// Behaves exactly like CardsAvailableWithFilter under a second name. The story passes the
    /// minimum count as the optional second argument.
    /// </summary>
    private object CardsAvailableWithFilterMinCount(object[] args)
    {
        return CardsAvailableWithFilter(args);
    }

    private object CardsAvailableWithFilter(object[] args)
    {
        // A minimum of one matching card applies when the story passes only the filter name.
        int requiredCardCount = 1;
        // A second argument, if present, must be an int. On bad input the result is true, so a
        // story condition built on this function is not blocked.
        if (args == null || args.Length < 1 || args[0].GetType() != typeof(string) || (args.Length > 1 && args[1].GetType() != typeof(int)))
        {
            Log.Error(LogGroups.Ink, $"Could not perform function {nameof(CardsAvailableWithFilter)} with arguments: {args}", methodName: CARDS_AVAILABLE_WITH_FILTER);
            return true;
        }

        if (args.Length > 1)
        {
            requiredCardCount = (int)args[1];
        }

        var filter = (string)args[0];
        CardUpgradeMaskData cardFilter = null;
        // Names are compared case-sensitively and the first matching filter wins.
        foreach (var filterData in _filters)
        {
            if (filter.Equals(filterData.GetName()))
            {
                cardFilter = filterData;
                break;
            }
        }

        if (cardFilter == null)
        {
            Log.Error(LogGroups.Ink, $"Could not perform function {nameof(CardsAvailableWithFilter)} with filter: {filter}\nYou probably want to check the StoryManager prefab to make sure the entry is present in the Ink State Inspector Filters list, and has the name described above,\nor edit the ink file to specify the new name of the card filter SO.", methodName: CARDS_AVAILABLE_WITH_FILTER);
            // An unknown filter name also yields true after logging.
            return true;
        }
        var deck = _saveManager.GetDeckState();
        int numMatchingCards = 0;
        // Counts every deck card the filter accepts. For example, 3 matches gives true for a
        // required count of 2 and false for a required count of 4.
        foreach (var card in deck)
        {
            if (cardFilter.FilterCard(card, _relicManager))
            {
                ++numMatchingCards;
            }
        }

        return numMatchingCards >= requiredCardCount;
    }

    /// <summary>
    /// Works like the filter check, but the reward builds its filter from the current save and
    /// relic state, and the threshold is the reward's numCardsToMerge.
    /// </summary>
    private object CardsAvailableForMerge(object[] args)
    {
        if (args == null || args.Length < 1 || args[0].GetType() != typeof(string))
        {
            Log.Error(LogGroups.Ink, $"Could not perform function {nameof(CardsAvailableForMerge)} with arguments: {args}", methodName: CARDS_AVAILABLE_FOR_MERGE);
            return true;
        }

        var filter = (string)args[0];
        SpellMergeRewardData mergeReward = null;
        foreach (var reward in _spellMergeRewards)
        {
            // Matches the argument against the reward's name field case-sensitively and takes the
            // first match.
            if (filter.Equals(reward.name))
            {
                mergeReward = reward;
                break;
            }
        }

        if (mergeReward == null)
        {
            Log.Error(LogGroups.Ink, $"Could not perform function {nameof(CardsAvailableForMerge)} with Reward Name: {filter}", methodName: CARDS_AVAILABLE_FOR_MERGE);
            return true;
        }

        // The filter is built again on every call, so it reflects the save and relic state at that
        // moment.
        var rootFilter = mergeReward.CreateInitialFilter(_saveManager, _relicManager);

        var deck = _saveManager.GetDeckState();
        int numMatchingCards = 0;
        foreach (var card in deck)
        {
            if (rootFilter.FilterCard(card, _relicManager))
            {
                ++numMatchingCards;
            }
        }

        return numMatchingCards >= mergeReward.numCardsToMerge;
    }

    /// <summary>
    /// Tries the And alternative first, so ", and " is taken as one separator rather than as a
    /// comma followed by an item that starts with "and". Otherwise a comma plus any trailing
    /// whitespace is the separator.
    /// </summary>
    private static readonly Regex RegexComma = new Regex(@"(?i)(?<And>,\s*and\s+)|(?<Comma>,\s*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private object LocalizeCommas(object[] args)
    {
        if (args == null || args.Length < 1 || args[0].GetType() != typeof(string))
        {
            Log.Error(LogGroups.Ink, $"Could not perform function {nameof(LocalizeCommas)} with arguments: {args}", methodName: LOCALIZE_COMMAS);
            return string.Empty;
        }

        string str = (string)args[0];
        // With no separator found, the input string is returned unchanged.
        var match = RegexComma.Matches(str);

        if(match.Count == 0)
        {
            return str;
        }

        var list = new List<string>(8);
        // The text before the first separator becomes the first item.
        list.Add(str.Substring(0, match[0].Index));

        var andSeparator = false;
        // Each separator adds the text from its end up to the next separator or the end of the
        // string. For "a, b, and c" the matches are ", " at index 1 and ", and " at index 4, which
        // give the items a, b and c.
        for(int i = 0; i < match.Count; i++)
        {
            var current = match[i];

            // Becomes true if any separator contained "and", and stays true from then on.
            andSeparator |= current.Groups["And"].Success;

            int indexAfterSeparator = current.Index + current.Length;
            int indexBeforeNextSeparator = i + 1 < match.Count ? match[i + 1].Index : str.Length;

            list.Add(str.Substring(indexAfterSeparator, indexBeforeNextSeparator - indexAfterSeparator));
        }

        // The items and the flag go to LocalizationUtil, which builds the localized list text.
        return LocalizationUtil.FormatListWithCommas(list, andSeparator);
    }
    private object LocalizeText(object[] args)
    {
        if (args == null || args.Length < 1 || args[0].GetType() != typeof(string))
        {
            Log.Error(LogGroups.Ink, $"Could not perform function {nameof(LocalizeText)} with arguments: {args}", methodName: LOCALIZE_TEXT);
            return string.Empty;
        }
        // Passes this inspector as the context, so inkinsert: parameters in the text resolve from
        // values set through SetTextInsertion.
        return ((string)args[0]).LocalizeInk( this );
    }

    private object SetTextInsertion(object[] args)
    {
        if (args == null || args.Length < 2 || args[0].GetType() != typeof(string) || args[1].GetType() != typeof(string))
        {
            Log.Error(LogGroups.Ink, $"Could not perform function {nameof(SetTextInsertion)} with arguments: {args}", methodName: SET_TEXT_INSERTION);
            return string.Empty;
        }

        var key = (string)args[0];
        var val = (string)args[1];

        // A later call with the same key, in any letter case, replaces the earlier value. The
        // value is kept exactly as given.
        _insertionText[key.ToLowerInvariant()] = val;

        // Returns empty text, so nothing appears where the story prints the result.
        return string.Empty;
    }

    private object IsClassUnlocked(object[] args) {
        if (args == null || args.Length < 1 || args[0].GetType() != typeof(string)) {
            Log.Error(LogGroups.Ink, $"Could not perform function {nameof(IsClassUnlocked)} - no valid argument.", methodName: IS_CLASS_UNLOCKED);
            return false;
        }

        string argument = (string)args[0];
        IReadOnlyList<ClassData> classDatas = _saveManager.GetBalanceData().GetClassDatas();
        ClassData classData = null;
        // Finds the class whose story ID equals the argument exactly, taking the first match.
        foreach (ClassData checkClass in classDatas) {
            if (argument.Equals(checkClass.GetStoryID())) {
                classData = checkClass;
                break;
            }
        }

        if (classData == null) {
            Log.Error(LogGroups.Ink, $"Could not find ClassData in {nameof(IsClassUnlocked)} with arguments: {argument}", methodName: IS_CLASS_UNLOCKED);
            return false;
        }

        // A class that needs a DLC not enabled in the run's starting conditions counts as locked
        // before the save manager's own unlock check runs.
        if (classData.GetRequiredDlc() != LansaLix.DLC.None && !_saveManager.GetStartingConditions().GetEnabledDlcs().Contains(classData.GetRequiredDlc())) {
            return false;
        }

        return _saveManager.IsClassUnlockedInRun(classData, false);
    }

    private object GetNumClassesUnlocked(object[] args) {
        // Unlike IsClassUnlocked, this applies no DLC check and calls IsClassUnlockedInRun for
        // every class in the balance data.
        return _saveManager.GetBalanceData().GetClassDatas().Where(c => _saveManager.IsClassUnlockedInRun(c, false)).Count();
    }

    //
    // ILocalizationParameterContext
    //

    public TranslationToken ParseLocalizationParameter(string param)
    {
        const string PATTERN = "inkinsert:";

        // Lowercasing the whole parameter makes the prefix check case-insensitive as well.
        param = param.ToLowerInvariant();
        if (!param.StartsWith(PATTERN))
        {
            return null;
        }

        // Whitespace around the tag is trimmed. For example, "InkInsert: Name " gives the tag
        // "name".
        var tag = param.Substring(PATTERN.Length).Trim();
        // Only checks that the tag exists. The value is discarded here and read again later.
        if (!_insertionText.TryGetValue(tag, out string _))
        {
            Log.Error(LogGroups.Localization, $"{nameof(InkStateInspector)}.{nameof(GetLocalizationParameterValue)}: Failed to find text for tag [{tag}] (from param [{param}])", methodName: nameof(ParseLocalizationParameter));
            return null;
        }

        // The token keeps only the tag, so GetLocalizationParameterValue looks the value up again
        // and gets the most recent SetTextInsertion.
        return new TranslationTokenInk(tag);
    }

    public string GetLocalizationParameterValue(TranslationToken token)
    {
        // Tokens of any other type are not handled here and give null.
        if (token.type != TranslationToken.Type.Ink)
        {
            return null;
        }

        var tag = ((TranslationTokenInk)token).tag;
        // A tag can be missing here even after a successful parse if the token is resolved through
        // a different inspector.
        if (!_insertionText.TryGetValue(tag, out var value))
        {
            Log.Error(LogGroups.Localization, $"{nameof(InkStateInspector)}.{nameof(GetLocalizationParameterValue)}: Failed to find text for tag [{tag}] (from param [?])", methodName: nameof(GetLocalizationParameterValue));
            return null;
        }
        return value;
    }

    public int? GetLocalizationParameterPluralAmount(TranslationToken token)
    {
        // Inserted ink text never supplies a plural amount.
        return null;
    }
}
