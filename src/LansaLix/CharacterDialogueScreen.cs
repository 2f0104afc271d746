/*
 * Runs a scripted character dialogue on a UI screen. ShowDialogue starts one coroutine that clears
 * earlier state, instantiates every referenced character portrait offscreen and every referenced
 * background under an inactive parent, then steps through the phrases one at a time. For each
 * phrase, it runs the phrase's text commands through a name-to-coroutine table built in Start,
 * sets the speaker and types out the localized text. Input sets the shared flags advanceDialogue,
 * skipManualCoroutines and skipDialogue, which the phrase loop and the command coroutines poll to
 * move on or jump to their end state. After the last phrase or a confirmed skip, progress is
 * saved, music is restored and the screen closes through a loading task.
 */
using DG.Tweening;
using Febucci.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using LansaLix.Audio;
using LansaLix.Loading;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;
using LansaLix.Logging;
using LansaLix.Analytics;

namespace LansaLix
{
    /// <summary>
    /// Screen shown above the HUD with the HUD set to no state. It holds the scene references set
    /// in the inspector and all per-dialogue runtime state, which Clear resets before each new
    /// dialogue.
    /// </summary>
    public sealed class CharacterDialogueScreen : UIScreen
    {
        /// <summary>
        /// Text box contents, emptied by Clear and by the clear command. Its localize component
        /// refreshes font and layout before each phrase is typed.
        /// </summary>
        [SerializeField]
        [AssertNotNull]
        private TextMeshProUGUI dialogueText;
        [SerializeField]
        [AssertNotNull]
        private GameObject speakerLabelContainer;
        [SerializeField]
        [AssertNotNull]
        private TextMeshProUGUI speakerLabel;
        /// <summary>
        /// Parent for newly instantiated portraits, and for portraits removed by the leave command,
        /// which also resets their offsets to zero here.
        /// </summary>
        [SerializeField]
        [AssertNotNull]
        private Transform offscreenParent;
        /// <summary>
        /// Alpha 0 hides the text box. A phrase with non-empty text sets it to 1, and Clear and the
        /// clear command set it back to 0.
        /// </summary>
        [SerializeField]
        [AssertNotNull]
        private CanvasGroup dialogueContainer;
        /// <summary>
        /// Its onTextShowed event calls OnTextDoneDisplaying, which shows nextIndicator. Input
        /// during the reveal skips straight to the full text.
        /// </summary>
        [SerializeField]
        [AssertNotNull]
        private TypewriterByCharacter typewriter;
        /// <summary>
        /// Its active state works as the text-finished flag. SkipAnimationOrAdvanceDialogue only
        /// advances while it is shown, unless forced.
        /// </summary>
        [SerializeField]
        [AssertNotNull]
        private Image nextIndicator;
        /// <summary>
        /// Only the current background is parented here. SetBackground first moves every other
        /// child to backgroundsInactiveParent.
        /// </summary>
        [SerializeField]
        [AssertNotNull]
        private Transform backgroundRoot;
        [SerializeField]
        [AssertNotNull]
        private Transform backgroundsInactiveParent;

        /// <summary>
        /// Placement spots looked up by DialogueSide. The char and move commands take the first
        /// spot whose side matches, and the speaker label falls back to the Center spot.
        /// </summary>
        [SerializeField]
        private List<CharacterDialogueCharacter> dialogueCharacters = new List<CharacterDialogueCharacter>();

        /// <summary>
        /// Tint multiplied into non-speaking portraits. The setactive command compares an image's
        /// color to it to choose which tweens to run.
        /// </summary>
        [SerializeField]
        private Color inactiveColor = Color.white;

        /// <summary>
        /// Uniform scale of non-speaking portraits. It is applied with the sign of the portrait's
        /// current x scale kept, so flips survive speaker changes.
        /// </summary>
        [SerializeField]
        private float inactiveScale = 0.9f;

        /// <summary>
        /// _BlurRadius target for portraits made inactive by setactive; portraits made active tween
        /// to 0 instead.
        /// </summary>
        [SerializeField]
        private float inactiveBlurRadius = 0.02f;

        /// <summary>
        /// Seconds for the color and blur tweens started by SetSpeaker and by the setactive
        /// command.
        /// </summary>
        [SerializeField]
        private float tweenDuration = 0.5f;

        /// <summary>
        /// Deactivated in ShowDialogue when the screen aspect ratio is between 1.76 and 1.79.
        /// </summary>
        [SerializeField]
        private GameObject[] hackItemsToHideAt16by9;

        [SerializeField]
        [LocalizedTextKey]
        private string skipDialogueConfirmationKey = String.Empty;

        /// <summary>
        /// Skip hint image; RefreshSprite and SetSprite return early while it is null.
        /// </summary>
        [Header("Skip Hint")]
        [SerializeField, AssertNotNull]
        private Image image = null;

        /// <summary>
        /// Control whose mapped sprite and controller label RefreshSprite shows for non-mouse
        /// devices.
        /// </summary>
        [SerializeField, AssertNotNull]
        private InputManager.Controls mappingID = InputManager.Controls.Cancel;

        [SerializeField, AssertNotNull]
        private TextMeshProUGUI label = null;

        /// <summary>
        /// Shown instead of the mapped sprite while the input device is the mouse, with escShortKey
        /// localized as its label.
        /// </summary>
        [SerializeField, AssertNotNull]
        private Sprite keyboardSprite = null;

        [SerializeField]
        [LocalizedTextKey]
        private string escShortKey = String.Empty;

        /// <summary>
        /// Localized into the speaker label in place of the real name, for the phrase containing a
        /// hidename command.
        /// </summary>
        [Header("Dialogue Command Configuration")]
        [SerializeField]
        [LocalizedTextKey]
        private string hiddenNameKey = String.Empty;

        /// <summary>
        /// GetColorFromParameter returns this when a parameter contains "default". A parameter
        /// matching none of the three color words gives opaque black.
        /// </summary>
        [SerializeField]
        private Color defaultColor = Color.black;

        [SerializeField]
        private Color flashbackColor = Color.white;

        [SerializeField]
        private Color pyreColor = Color.red;

        /// <summary>
        /// Seconds for the char, leave and silhouettefadeout fades at default speed. The speed
        /// multiplier scales elapsed time, so Fast halves the real duration.
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        private float characterFadeDuration = 0.2f;

        /// <summary>
        /// Replaces characterFadeDuration when the options parameter of char or silhouettefadeout
        /// contains "longfade".
        /// </summary>
        [SerializeField]
        [Range(0f, 5f)]
        private float longcharacterFadeDuration = 1.5f;

        /// <summary>
        /// Seconds for the move command's slide at default speed.
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        private float characterMoveDuration = 0.5f;

        /// <summary>
        /// Maps normalized progress to the interpolation weight for fadein, fadeout and the
        /// horizontal part of move.
        /// </summary>
        [SerializeField]
        private AnimationCurve easeCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        /// <summary>
        /// Evaluated on the same progress as easeCurve in move, and multiplied into the
        /// interpolated y position.
        /// </summary>
        [SerializeField]
        private AnimationCurve characterMoveCurveY = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        /// <summary>
        /// Sampled from 0 to 1 as char fades a portrait in, and from 1 to 0 as leave fades it out.
        /// Each sample is multiplied by a tint color.
        /// </summary>
        [SerializeField]
        private Gradient characterFadeGradient = new Gradient();

        /// <summary>
        /// Sampled from 0 to 1 by silhouettefadeout, multiplied by white or inactiveColor depending
        /// on the portrait's silhouette flag.
        /// </summary>
        [SerializeField]
        private Gradient silhouetteFadeGradient = new Gradient();

        /// <summary>
        /// Overlay toggled on and off by the flashback command; Clear deactivates it.
        /// </summary>
        [SerializeField]
        private Image flashback;

        /// <summary>
        /// Full-screen overlay whose color fadein and fadeout animate; Clear makes it fully
        /// transparent.
        /// </summary>
        [SerializeField]
        private Image fade;

        /// <summary>
        /// Seconds for fadein and fadeout at default speed. longOverallFadeDuration replaces it
        /// when the parameter contains "longfade".
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        private float overallFadeDuration = 0.5f;

        [SerializeField]
        [Range(0f, 5f)]
        private float longOverallFadeDuration = 5f;

        /// <summary>
        /// Portraits of the current dialogue, keyed by a lower-case id derived from the character
        /// data's asset name. The entries are value tuples, so changing the silhouette flag
        /// requires writing the tuple back into the dictionary.
        /// </summary>
        private readonly Dictionary<string, (RectTransform rect, Image image, Material imageMaterial, bool silhouette, DialogueCharacterData characterData)> instantiatedCharacters = new Dictionary<string, (RectTransform rect, Image image, Material imageMaterial, bool silhouette, DialogueCharacterData characterData)> ();
        /// <summary>
        /// Background instances keyed by background id. Slots that share an id share one instance.
        /// </summary>
        private readonly Dictionary<string, (Transform background, DialogueSlotData slotData)> instantiatedBackgrounds = new Dictionary<string, (Transform background, DialogueSlotData slotData)> ();
        /// <summary>
        /// Components given tweens during the dialogue, so Clear can kill those tweens before
        /// destroying the objects.
        /// </summary>
        private readonly HashSet<Component> componentsWithTweens = new HashSet<Component> ();

        /// <summary>
        /// Runs ShowDialogueCoroutine; each ShowDialogue call stops the previous run before
        /// starting a new one.
        /// </summary>
        private CoroutineController coroutineController;
        private SaveManager saveManager;
        /// <summary>
        /// Non-null while WaitAndStartMusic is pending. The coroutine sets it to null at its end,
        /// and OnDestroy stops it if it is still running.
        /// </summary>
        private CoroutineController startMusicCoroutine;
        /// <summary>
        /// Set at the end of Start. ShowDialogueCoroutine waits on it because the command table and
        /// the typewriter listener are created in Start.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// Ends the wait loop of the current phrase. It is reset to false before each phrase
        /// starts.
        /// </summary>
        private bool advanceDialogue = false;
        /// <summary>
        /// Only ever set to true, by confirming the skip dialog. It breaks the phrase loop, makes
        /// ApplyScreenInput ignore input, and is reported in analytics.
        /// </summary>
        private bool skipDialogue = false;
        /// <summary>
        /// True while the typewriter is revealing text, so the first press completes the text
        /// instead of advancing.
        /// </summary>
        private bool isPhraseAnimating = false;
        /// <summary>
        /// Set by every advance or skip press and by nextphrase. Command coroutines poll it to jump
        /// to their end state, and CleanupPhrase clears it.
        /// </summary>
        private bool skipManualCoroutines;
        /// <summary>
        /// Index of the phrase being shown. After the loop it holds how far the dialogue got, which
        /// is sent to analytics; Close sets it to -1.
        /// </summary>
        private int currentPhraseIndex;
        /// <summary>
        /// Set by hidename, then cleared in ShowPhrase after the speaker step of the same phrase.
        /// </summary>
        private bool useHiddenName;
        /// <summary>
        /// Set when the loading screen signals that its transition is starting. This lets
        /// WaitAndStartMusic continue even while the loading screen still reports working.
        /// </summary>
        private bool fadingInAfterLoadingComplete;

        /// <summary>
        /// Maps a command name to the coroutine that performs it. It is filled once in Start, and
        /// ShowPhrase skips names not found here without logging.
        /// </summary>
        private readonly Dictionary<string, CommandParser> commandParsers = new Dictionary<string, CommandParser>();
        /// <summary>
        /// Name of the dialogue being shown, included in command error logs.
        /// </summary>
        private string debugLogDialogueDataName = String.Empty;

        /// <summary>
        /// Command handler signature. It receives the command's parameter strings and returns an
        /// enumerator that the phrase coroutine yields on, so one command can span several frames.
        /// </summary>
        public delegate IEnumerator CommandParser(IReadOnlyList<string> parameters);

        /// <summary>
        /// Command names used as keys in commandParsers. flip, longfade, setactive and flashback
        /// are also searched for as words inside parameter strings.
        /// </summary>
        public const string CommandSpeaker = "speaker";
        public const string CommandChar = "char";
        public const string CommandClear = "clear";
        public const string CommandFadeIn = "fadein";
        public const string CommandFadeOut = "fadeout";
        public const string CommandFlashback = "flashback";
        public const string CommandFlip = "flip";
        public const string CommandHideName = "hidename";
        public const string CommandLeave = "leave";
        public const string CommandMove = "move";
        public const string CommandWait = "wait";
        public const string CommandLongFade = "longfade";
        public const string CommandSilhouetteFadeOut = "silhouettefadeout";
        public const string CommandPlayFmv = "playfmv";
        public const string CommandNextPhrase = "nextphrase";
        public const string CommandChangeBackground = "changebg";
        public const string CommandPlayMusic = "playbg";
        public const string CommandStopMusic = "stopbg";
        public const string CommandSetActive = "setactive";

        public override ScreenName GetScreenName()
        {
            return ScreenName.CharacterDialogue;
        }

        /// <summary>
        /// Drawn above the HUD, while GetHudState sets the HUD to NONE.
        /// </summary>
        public override ScreenManager.ScreenPriority GetScreenPriority()
        {
            return ScreenManager.ScreenPriority.AboveHud;
        }

        public override Hud.State GetHudState()
        {
            return Hud.State.NONE;
        }

        /// <summary>
        /// The command parsers and the typewriter listener must exist before isInitialized lets a
        /// pending ShowDialogueCoroutine continue. Clear runs first so the screen starts empty.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // Subscribed here and removed in OnDestroy.
            LoadingScreen.TransitionStartingSignal.AddListener(FadingInAfterLoadingComplete);

            // Stops any earlier music coroutine so only one waits at a time.
            startMusicCoroutine?.Stop();
            startMusicCoroutine = this.StartCoroutineController(WaitAndStartMusic());

            typewriter.onTextShowed.AddListener(OnTextDoneDisplaying);

            CreateCommandParsers();

            Clear();
            isInitialized = true;

            CoreSignals.InputModeChanged.AddListener(OnInputModeChanged);
            // Shows the skip hint for the current device right away; later device changes arrive
            // through OnInputModeChanged.
            RefreshSprite(inputManager.currentInputDeviceMode);
        }

        /// <summary>
        /// Wipes out all the dialogue data and makes the system ready to show new data.
        /// </summary>
        private void Clear()
        {
            // Empties the typewriter first, so no reveal continues on the old text.
            typewriter.ShowText(string.Empty);
            flashback.gameObject.SetActive(false);
            fade.color = Color.clear;
            dialogueContainer.alpha = 0f;
            dialogueText.SetTextSafe(string.Empty);
            // Hides the speaker label. It runs before the kill loop, so the tweens it starts on
            // existing portraits are killed with the rest.
            SetSpeaker(null, null);

            // Kills tracked tweens before their objects are destroyed, then empties the set so it
            // only tracks the next dialogue.
            foreach (Component component in componentsWithTweens)
            {
                component.OrNull()?.DOKill();
            }
            componentsWithTweens.Clear();

            foreach (var character in instantiatedCharacters)
            {
                character.Value.image.OrNull()?.DOKill();
                // This is the per-portrait material copy made in ShowDialogueCoroutine, so only
                // that copy is destroyed, after its blur tweens are killed.
                if (character.Value.imageMaterial != null)
                {
                    character.Value.imageMaterial.DOKill();
                    Destroy(character.Value.imageMaterial);
                }
                Destroy(character.Value.rect.gameObject);
            }
            instantiatedCharacters.Clear();

            // Destroys each background instance whether it is currently under backgroundRoot or
            // the inactive parent.
            foreach (var slotData in instantiatedBackgrounds)
            {
                Destroy(slotData.Value.background.gameObject);
            }
            instantiatedBackgrounds.Clear();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Destroys the portraits, material copies and backgrounds and kills their tweens, then
            // the signal listeners are removed.
            Clear();
            CoreSignals.InputModeChanged.RemoveListener(OnInputModeChanged);
            startMusicCoroutine?.Stop();

            LoadingScreen.TransitionStartingSignal.RemoveListener(FadingInAfterLoadingComplete);

        }

        /// <summary>
        /// When the input manager arrives, the skip hint is refreshed with no previous device.
        /// </summary>
        public override void NewProviderAvailable(IProvider newProvider)
        {
            base.NewProviderAvailable(newProvider);

            DepInjector.MapProvider(newProvider, ref saveManager);
            if (DepInjector.MapProvider(newProvider, ref inputManager))
            {
                OnInputModeChanged(inputManager.currentInputDeviceMode, InputDeviceType.None);
            }
        }

        /// <summary>
        /// Refreshes the skip hint again once the input manager is fully installed, this time
        /// passing its previous mode.
        /// </summary>
        public override void NewProviderFullyInstalled(IProvider newProvider)
        {
            if (newProvider is InputManager)
            {
                OnInputModeChanged(inputManager.currentInputDeviceMode, inputManager.previousInputDeviceMode);
            }
        }

        /// <summary>
        /// Drops the cached managers when their provider goes away. A null saveManager later skips
        /// saving progress and reading the speed preference.
        /// </summary>
        public override void ProviderRemoved(IProvider removeProvider)
        {
            base.ProviderRemoved(removeProvider);

            DepInjector.UnmapProvider(removeProvider, ref saveManager, null);
            DepInjector.UnmapProvider(removeProvider, ref inputManager, null);
        }

        private void FadingInAfterLoadingComplete()
        {
            fadingInAfterLoadingComplete = true;
        }

        /// <summary>
        /// Waits until the loading screen has begun its transition or stopped working, then plays
        /// the current track, or "Outpost" when none is playing. The cross-fade time comes from
        /// balance data, or is 0.75 s when there is none.
        /// </summary>
        private IEnumerator WaitAndStartMusic()
        {
            // Wait for the loading screen to finish fading out
            yield return new WaitUntil(() => fadingInAfterLoadingComplete || !LoadingScreen.IsWorking());

            BalanceData balanceData = saveManager?.GetBalanceData();
            CoroutineHelper.DelayForTimeOrFrameEquivalent(balanceData?.GetMusicStartAfterLoadScreenDelayTimeLongSecs() ?? 0.75f);

            string currentTrack = soundManager.GetCurrentMusicTrackName();
            currentTrack = string.IsNullOrEmpty(currentTrack) ? "Outpost" : currentTrack;
            soundManager.PlayMusic(currentTrack, balanceData?.GetMusicStartAfterLoadScreenCrossFadeTimeSecs() ?? 0.75f, 0f);

            // The fallback track also switches the mixer to the "Base" snapshot.
            if (currentTrack == "Outpost")
            {
                soundManager.TransitionToSnapshot("Base");
            }

            // Marks the coroutine as finished, so OnDestroy has nothing to stop.
            startMusicCoroutine = null;
        }

        /// <summary>
        /// Entry point. Calling it again during a dialogue stops the old run, and the new run's
        /// Clear wipes the old state.
        /// </summary>
        public void ShowDialogue(DialogueData dialogueData, StoryProgressionReward reward, bool markAsCompleted)
        {
            // Temporary hack to hide all the portraits except the right one 
            // for the probably too late added extra wide version of the first fight scene.
            float aspect = (float)Screen.width / Screen.height;
            // Example: 1920x1080 gives 1.777, which is inside the range, so the listed objects are
            // hidden; 2560x1080 gives 2.37, which keeps them.
            if (aspect >= 1.76f && aspect <= 1.79f)
            {
                foreach (GameObject gameObject in hackItemsToHideAt16by9)
                {
                    gameObject.SetActive(false);
                }
            }

            coroutineController?.Stop();
            coroutineController = this.StartCoroutineController(ShowDialogueCoroutine(dialogueData, reward, markAsCompleted));
        }
    
        /// <summary>
        /// Drives one dialogue from setup to exit. The phrase coroutine is not started with Unity
        /// but stepped by hand each frame from this one.
        /// </summary>
        private IEnumerator ShowDialogueCoroutine(DialogueData dialogueData, StoryProgressionReward reward, bool markAsCompleted)
        {
            // Removes everything left from an earlier dialogue before anything new is
            // instantiated.
            Clear();

            // Start builds the command table; phrases run before that would find no commands.
            while (!isInitialized)
            {
                yield return null;
            }

            SetSpeaker(null, null);

            // Instantiate character visual prefabs

            foreach (var character in dialogueData.GetReferencedCharacterDatas())
            {
                // Instantiates from the already loaded asset. A missing asset, or a prefab without
                // a RectTransform, produces no entry, and commands for that id then log errors.
                GameObject characterVisual = InstantiatePrefab(offscreenParent, character.GetVisualPrefabRef());
                if (characterVisual != null && characterVisual.TryGetComponent(out RectTransform rectTransform))
                {
                    // Example: an asset named "DialogueCharacter_Guard(Clone)" becomes "guard".
                    // Commands and speaker ids must use this lower-case form, and when two
                    // characters give the same id only the first is registered.
                    string id = character.name.Replace("DialogueCharacter_", "").Replace("(Clone)", "").ToLower().Trim();
                    if (!string.IsNullOrWhiteSpace(id) && !instantiatedCharacters.ContainsKey(id))
                    {
                        Image image = characterVisual.GetComponentInChildren<Image>();
                        Material imageMaterial = null;
                        if (image != null)
                        {
                            var imageMaterialOld = image.material.OrNull();
                            if (imageMaterialOld != null)
                            {
                                // Copies the material so setactive's blur changes stay on this
                                // portrait and do not reach other images sharing the original.
                                // Clear destroys the copy.
                                imageMaterial = new Material(imageMaterialOld.shader);
                                imageMaterial.CopyPropertiesFromMaterial(imageMaterialOld);
                                image.material = imageMaterial;
                            }
                        }

                        // Starts with the silhouette flag off; the char and setactive commands
                        // change it.
                        instantiatedCharacters.Add(id, (rectTransform, image, imageMaterial, false, character));
                    }
                }
            }

            // Instantiate background prefabs

            foreach (var slot in dialogueData.GetReferencedSlotDatas())
            {
                // Each id is instantiated once. A failed instantiation leaves the id absent, and
                // SetBackground then shows nothing for it.
                string backgroundId = slot.GetBackgroundId();
                if (instantiatedBackgrounds.ContainsKey(backgroundId))
                {
                    continue;
                }

                GameObject background = InstantiatePrefab(backgroundsInactiveParent, slot.GetBackgroundPrefabRef());
                if (background == null)
                {
                    continue;
                }

                instantiatedBackgrounds.Add(backgroundId, (background.transform, slot));
            }

            // Parents the dialogue's starting slot background under backgroundRoot after moving
            // the current children out.
            SetBackground(dialogueData.GetSlot());

            nextIndicator.gameObject.SetActive(false);

            // Remember the music that was playing before the dialogue

            string musicOld = soundManager.GetCurrentMusicTrackName();

            // Wait in case any commands change things

            yield return null;

            // Setup phrases

            currentPhraseIndex = 0;

            // Stepping the phrase by hand with Update lets the loop check the skip flag between
            // steps, and drain the remaining steps at once after an advance.
            var showPhraseCoroutine = new ManualCoroutine();

            // The phrase count is read again on every pass; the loop ends after the last phrase or
            // on a confirmed skip.
            while (currentPhraseIndex < dialogueData.GetPhrases().Count)
            {
                if (skipDialogue)
                {
                    break;
                }

                // Reset before the phrase starts, so a nextphrase command run during the first
                // Update sets it for this phrase.
                advanceDialogue = false;

                // Start phrase

                showPhraseCoroutine.Start(ShowPhrase(dialogueData, currentPhraseIndex));

                // Each frame advances the phrase coroutine by one step. The loop exits when input
                // or nextphrase sets advanceDialogue, or when a skip is confirmed.
                while (!advanceDialogue)
                {
                    showPhraseCoroutine.Update();

                    if (skipDialogue)
                    {
                        break;
                    }

                    yield return null;
                }

                // Every advance sets skipManualCoroutines, so running commands jump to their end
                // state. Draining them here applies their final colors and positions before
                // cleanup, and usually finishes within the same frame.
                if (skipManualCoroutines)
                {
                    // A command that does not watch skipManualCoroutines, such as playfmv waiting
                    // for its screen, keeps this loop running over later frames.
                    while (showPhraseCoroutine.IsRunning())
                    {
                        showPhraseCoroutine.Update();
                        if (showPhraseCoroutine.IsRunning())
                        {
                            yield return null;
                        }
                    }
                }

                // End phrase

                CleanupPhrase();
                // On a confirmed skip the coroutine was not drained, so whatever remains of it is
                // cut off here.
                showPhraseCoroutine.Stop();

                // Go to the next phrase

                currentPhraseIndex++;
            }


            // Completion is recorded only when requested and a save manager exists. The reward is
            // granted first, and a skipped dialogue still counts, with bool1 marking the skip and
            // int1 the phrase index reached.
            if (markAsCompleted && saveManager != null)
            {
                if (reward != null)
                {
                    saveManager.GiveStoryProgressionReward(reward);
                }
                saveManager.GetMetagameSave().SetDialogueCompleted(dialogueData.GetID());
                Analytics.Analytics.Track(new AnalyticsEvent.DialogueSeenEvent()
                {
                    string1 = dialogueData.GetID(),
                    bool1 = skipDialogue,
                    int1 = currentPhraseIndex
                });
                
            }

            // The first named dialogue stops music using the load-screen cross-fade time. The
            // second keeps whatever its commands left playing, and any other dialogue restores the
            // track that was playing before it started.
            if (dialogueData.name == "CoreDialogue_005_PreFirstRun")
            {
                soundManager.StopMusic(allGameManagers.GetSaveManager().GetBalanceData().GetMusicStopBeforeLoadScreenCrossFadeTimeSecs());
            }
            else if (dialogueData.name != "CoreDialogue_070_ClanReturnA")
            {
                // If there isn't an override track, just put back whatever was playing before
                soundManager.PlayMusic(musicOld, allGameManagers.GetSaveManager().GetBalanceData().GetDialogueMusicCrossFadeTimeSecs());
            }
            

            // Exit screen
            LoadingScreen.AddTask(new LoadInstantly(LoadingScreen.DisplayStyle.FullScreen, () => Close(), false), true);
        }

        /// <summary>
        /// Runs one phrase: its commands in order, each finishing before the next starts, then the
        /// speaker, then the text.
        /// </summary>
        private IEnumerator ShowPhrase(DialogueData dialogueData, int phraseIndex)
        {
            // Recorded so command error logs can name the dialogue.
            debugLogDialogueDataName = dialogueData.name;

            var dialoguePhrase = dialogueData.GetPhrases()[phraseIndex];
            string speakerId = dialoguePhrase.GetSpeakerId();
            nextIndicator.gameObject.SetActive(false);

            // Run commands

            var commands = dialoguePhrase.GetCommands();
            foreach (DialogueCommand command in commands)
            {
                // The handler's enumerator is yielded, so a command that waits, such as wait or
                // playfmv, holds back the commands after it.
                if (commandParsers.TryGetValue(command.Command, out var parser))
                {
                    yield return parser.Invoke(command.Parameters);
                }
            }

            // Set speaker

            if (instantiatedCharacters.TryGetValue(speakerId, out var entry))
            {
                SetSpeaker(speakerId, entry.characterData);
                // hidename replaces the label text after SetSpeaker has placed and shown the
                // label.
                if (useHiddenName)
                {
                    speakerLabel.SetTextSafe(hiddenNameKey.Localize());
                    speakerLabelContainer.SetActive(true);
                }
            }

            // Cleared even when no speaker was found, so hidename only affects the phrase it
            // appears in.
            useHiddenName = false;

            // Display phrase text

            string localizedText = dialoguePhrase.GetLocalizedText();

            // A phrase with only commands shows no text and never fires onTextShowed. Input alone
            // then cannot advance it; a nextphrase command or a confirmed skip ends it.
            if (!string.IsNullOrEmpty(localizedText))
            {
                dialogueContainer.alpha = 1f;

                dialogueText.GetLocalizeComponent().UpdateFontAndLayout();

                typewriter.ShowText(localizedText);
                typewriter.StartShowingText();
                isPhraseAnimating = true;

                // Without a save manager, the typewriter keeps whatever speed it last had.
                if (saveManager != null)
                {
                    DialogueSpeed dialogueSpeed = saveManager.GetPreferencesManager().DialogueSpeed;
                    var balanceData = saveManager.GetBalanceData();
                    var fastDialogueMultiplier = balanceData.GetFastDialogueMultiplier();

                    // Fast multiplies reveal speed by the balance-data multiplier. Instant reveals
                    // everything and calls OnTextDoneDisplaying directly, so the indicator shows
                    // at once. Any other setting resets the speed to 1.
                    if (dialogueSpeed == DialogueSpeed.Fast)
                    {
                        typewriter.SetTypewriterSpeed(fastDialogueMultiplier);
                    }
                    else if (dialogueSpeed == DialogueSpeed.Instant)
                    {
                        typewriter.SkipTypewriter();
                        OnTextDoneDisplaying();
                    }
                    else
                    {
                        typewriter.SetTypewriterSpeed(1f);
                    }
                }
            }
        }

        /// <summary>
        /// Two-step input: a press during the reveal completes the text, and the next press, once
        /// nextIndicator shows, sets advanceDialogue. Passing force advances even while the
        /// indicator is hidden.
        /// </summary>
        private void SkipAnimationOrAdvanceDialogue(bool force = false)
        {
            // Set on every call, including a press that only completes the text, so the phrase's
            // running commands jump to their end state.
            skipManualCoroutines = true;

            bool playClickSFX = false;

            if (isPhraseAnimating)
            {
                typewriter.SkipTypewriter();
                OnTextDoneDisplaying();
            }
            else if (nextIndicator.gameObject.activeSelf || force)
            {
                advanceDialogue = true;
                playClickSFX = true;
            }

            // play click sound effect
            if (playClickSFX)
            {
                soundManager.PlaySfx("UI_AdvanceDialogue");
            }
        }

        /// <summary>
        /// Called by the typewriter event and directly on skips. Showing the indicator is what
        /// allows the next press to advance.
        /// </summary>
        private void OnTextDoneDisplaying()
        {
            isPhraseAnimating = false;
            nextIndicator.gameObject.SetActive(true);
        }

        /// <summary>
        /// Resets per-phrase state between phrases, and deactivates the FMV screen in case playfmv
        /// left it open.
        /// </summary>
        private void CleanupPhrase()
        {
            nextIndicator.gameObject.SetActive(false);
            typewriter.StopShowingText();
            isPhraseAnimating = false;
            skipManualCoroutines = false;
            screenManager.SetScreenActive(ScreenName.DialogueFmv, false);
        }

        public override void Close()
        {
            // Sets the phrase index to -1 and unloads dialogue assets through the asset loading
            // manager before the base close.
            currentPhraseIndex = -1;

            assetLoadingManager?.UnloadCharacterDialogue();

            base.Close();
        }

        /// <summary>
        /// Uses the reference's already loaded Asset without loading it. A null reference or an
        /// unloaded asset returns null.
        /// </summary>
        private static GameObject InstantiatePrefab(Transform transformRoot, AssetReferenceGameObject prefabAssetRef)
        {
            GameObject prefab = prefabAssetRef?.Asset as GameObject;
            GameObject instance = null;
            if (prefab != null)
            {
                instance = Instantiate(prefab, transformRoot);
            }
            return instance;
        }

        /// <summary>
        /// Shows the localized name label for the speaker, then tints and scales every portrait:
        /// white at full scale for the speaker, inactiveColor at inactiveScale for the others.
        /// </summary>
        private void SetSpeaker(string speakerId, DialogueCharacterData characterData)
        {
            string speakerText = string.Empty;
            if (characterData != null)
            {
                speakerText = characterData.GetNameKey().Localize().Trim();
            }

            speakerLabel.SetTextSafe(speakerText);
            // An empty name after trimming, including the null call from Clear, hides the label.
            if (!string.IsNullOrEmpty(speakerText))
            {
                speakerLabelContainer.SetActive(true);
                SetSpeakerLabelPositionFromCurrentSpeaker(speakerId);
            }
            else
            {
                speakerLabelContainer.SetActive(false);
            }

            foreach (var character in instantiatedCharacters)
            {
                // Compared by character data reference, so with null data, as from Clear, every
                // portrait that has data counts as non-speaking.
                bool isCurrentSpeaker = character.Value.characterData == characterData;
                var characterImage = character.Value.image;
                if (characterImage != null)
                {
                    // Images that are exactly black keep their color; an example is a portrait
                    // faded in by char as a silhouette with an opaque gradient end. Portraits with
                    // the silhouette flag return to white whether or not they speak.
                    if (characterImage.color != Color.black)
                    {
                        if (character.Value.silhouette)
                        {
                            characterImage.DOColor(Color.white, tweenDuration);
                        }
                        else
                        {
                            characterImage.DOColor(isCurrentSpeaker ? Color.white : inactiveColor, tweenDuration);
                        }
                    }
                    // Added even when no tween starts, so Clear always checks this image.
                    componentsWithTweens.Add(characterImage);
                }

                var characterTransformRoot = character.Value.rect;

                // flip regardless of current scale factoring in if characters is facing left or right naturally
                var scale = isCurrentSpeaker ? 1f : inactiveScale;
                // Example: a flipped non-speaker at x scale -0.9 that becomes the speaker gets
                // flip -1 and scale (-1, 1, 1).
                float flip = characterTransformRoot.localScale.x > 0 ? 1f : -1f;
                characterTransformRoot.localScale = new Vector3(scale * flip, scale, scale);
            }
        }

        private void SetSpeakerLabelPositionFromCurrentSpeaker(string speakerId)
        {
            // Try to find the last used side
            CharacterDialogueCharacter spot = null;
            // The spot is read as the CharacterDialogueCharacter on the portrait's grandparent, if
            // there is one.
            if (!string.IsNullOrEmpty(speakerId) && instantiatedCharacters.TryGetValue(speakerId, out var entry))
            {
                spot = entry.rect.OrNull()?.parent.OrNull()?.parent.OrNull()?.gameObject.GetComponent<CharacterDialogueCharacter>();
            }

            // Fall back to the middle if we didn't find a character
            if (spot == null)
            {
                // When no Center spot exists either, the label keeps its current position.
                spot = dialogueCharacters.Find(d => d.GetDialogueSide() == DialogueSide.Center);
            }

            if (spot != null)
            {
                spot.SetSpeakerLabelPosition((RectTransform)speakerLabelContainer.transform);
            }
        }

        private void SetBackground(DialogueSlotData slotData)
        {
            // A null slot looks up an empty id.
            SetBackground(slotData?.GetBackgroundId() ?? string.Empty);
        }
        
        /// <summary>
        /// bgFadeSpeed is the fade duration in seconds; 0 shows the background without a fade.
        /// </summary>
        private void SetBackground(string backgroundId, float bgFadeSpeed = 0f)
        {
            // Iterates backwards because reparenting removes children from backgroundRoot and
            // shifts the later indices.
            for (int i = backgroundRoot.childCount - 1; i >= 0; --i)
            {
                backgroundRoot.GetChild(i).SetParent(backgroundsInactiveParent);
            }

            // An unknown id leaves backgroundRoot empty, so no background shows.
            if (instantiatedBackgrounds.TryGetValue(backgroundId, out var slotInstance))
            {
                slotInstance.background.SetParent(backgroundRoot);

                // fade new background in
                for (int i = slotInstance.background.childCount - 1; i >= 0; --i)
                {
                    Transform layer = slotInstance.background.GetChild(i);

                    // Only direct children with an Image fade, from black to white. Each tween is
                    // tracked so Clear can kill it.
                    if (layer.TryGetComponent<Image>(out Image image) && bgFadeSpeed > 0)
                    {
                        image.color = Color.black;
                        image.DOColor(Color.white, bgFadeSpeed);
                        componentsWithTweens.Add(image);
                    }
                }
            }

            // Configures the first AspectRatioFitter found under the root, after the swap.
            GameObjectUtil.ConfigureAspectFitter(backgroundRoot.GetComponentInChildren<AspectRatioFitter>());
        }

        /// <summary>
        /// Mouse mode shows the keyboard sprite with the localized short key. Every other device
        /// type, including None, shows the sprite and controller label mapped to mappingID.
        /// </summary>
        private void RefreshSprite(InputDeviceType deviceID)
        {
            if (image == null)
            {
                return;
            }

            InputManager.Inst.GetSpriteAndLabelForMapping(mappingID, out Sprite sprite, out string mouse, out string controller);

            if (deviceID == InputDeviceType.Mouse)
            {
                SetSprite(keyboardSprite, escShortKey.Localize());
            }
            else
            {
                SetSprite(sprite, controller);
            }
        }

        private void SetSprite(Sprite sprite, string text = null)
        {
            if (image == null)
            {
                return;
            }

            image.sprite = sprite;
            // The label is optional; only the sprite is required.
            label.OrNull()?.SetTextSafe(text);
        }

        public override void OnInputModeChanged(InputDeviceType deviceID, InputDeviceType previousdeviceID)
        {
            RefreshSprite(deviceID);
        }

        /// <summary>
        /// Returns true, consuming the input, for every control while the dialogue runs. It returns
        /// false only after a skip has been confirmed.
        /// </summary>
        public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
        {
            if (skipDialogue)
            {
                return false; // Don't allow skipping dialogue more than once
            }
            
            // Advance and click both go through the two-step logic of
            // SkipAnimationOrAdvanceDialogue.
            if (triggeredMappingID == InputManager.Controls.AdvanceDialogue
                || triggeredMappingID == InputManager.Controls.Clicked)
            {
                SkipAnimationOrAdvanceDialogue();
                return true;
            }

            // Skip or any close input asks for confirmation, and only confirming sets
            // skipDialogue, which the phrase loop reads on its next frame. Without a screen
            // manager, the input is consumed and nothing happens.
            if (triggeredMappingID == InputManager.Controls.SkipDialogue
                || InputHelper.IsCloseInput(triggeredMappingID))
            {
                if (screenManager != null)
                {
                    SoundManager.PlaySfxSignal.Dispatch("UI_Click");
                    string confirmationString = skipDialogueConfirmationKey.Localize();
                    screenManager.ShowConfirmationDialog(confirmationString, delegate ()
                    {
                        skipDialogue = true;
                    });
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// Dictionary.Add throws on duplicate keys, so this must run only once; Start is its only
        /// caller.
        /// </summary>
        private void CreateCommandParsers()
        {
            commandParsers.Add(CommandChangeBackground, ParseCommand_ChangeBackground);
            commandParsers.Add(CommandChar, ParseCommand_Char);
            commandParsers.Add(CommandClear, ParseCommand_Clear);
            commandParsers.Add(CommandFadeIn, ParseCommand_Fadein);
            commandParsers.Add(CommandFadeOut, ParseCommand_Fadeout);
            commandParsers.Add(CommandFlashback, ParseCommand_Flashback);
            commandParsers.Add(CommandFlip, ParseCommand_Flip);
            commandParsers.Add(CommandHideName, ParseCommand_Hidename);
            commandParsers.Add(CommandLeave, ParseCommand_Leave);
            commandParsers.Add(CommandLongFade, ParseCommand_Wait);
            commandParsers.Add(CommandMove, ParseCommand_Move);
            commandParsers.Add(CommandNextPhrase, ParseCommand_NextPhrase);
            commandParsers.Add(CommandPlayFmv, ParseCommand_PlayFmv);
            commandParsers.Add(CommandPlayMusic, ParseCommand_PlayMusic);
            commandParsers.Add(CommandStopMusic, ParseCommand_StopMusic);
            commandParsers.Add(CommandSilhouetteFadeOut, ParseCommand_SilhouetteFadeOut);
            commandParsers.Add(CommandWait, ParseCommand_Wait);
            commandParsers.Add(CommandSetActive, ParseCommand_SetActive);
        }

        /// <summary>
        /// Speed words found inside command parameters. Each maps to a time multiplier, and Instant
        /// skips the animation loops entirely.
        /// </summary>
        private enum ParseSpeed
        {
            Default,
            Instant,
            Slow,
            VerySlow,
            Slowest,
            Fast,
            VeryFast
        };

        /// <summary>
        /// Exact, case-sensitive match. Any other word gives None, and char and move then log an
        /// error unless some spot has side None.
        /// </summary>
        private DialogueSide GetDialogueSideFromString(string str)
        {
            return str switch
            {
                "left" => DialogueSide.Left,
                "right" => DialogueSide.Right,
                "center" => DialogueSide.Center,
                "midleft" => DialogueSide.MidLeft,
                "midright" => DialogueSide.MidRight,
                "offleft" => DialogueSide.OffLeft,
                "offright" => DialogueSide.OffRight,
                "midleftfront" => DialogueSide.MidLeftFront,
                "midrightfront" => DialogueSide.MidRightFront,
                "centerfront" => DialogueSide.CenterFront,
                "midleftup" => DialogueSide.MidLeftUp,
                "midrightup" => DialogueSide.MidRightUp,
                "centerup" => DialogueSide.CenterUp,
                "centeruphigher" => DialogueSide.CenterUpHigher,
                "leftmost" => DialogueSide.LeftMost,
                "rightmost" => DialogueSide.RightMost,
                _ => DialogueSide.None,
            };
        }

        /// <summary>
        /// The whole parameter string is searched, so an options word such as "flip_fast" yields
        /// Fast, and text without a speed word gives Default.
        /// </summary>
        private ParseSpeed GetParseSpeedFromParameter(string parameter)
        {
            var speed = ParseSpeed.Default;

            // Substring checks run in order and the first match wins, so "veryslow" and "slowest"
            // are checked before "slow", and "veryfast" before "fast".
            if (parameter.Contains("instant"))
            {
                speed = ParseSpeed.Instant;
            }
            else if (parameter.Contains("veryslow"))
            {
                speed = ParseSpeed.VerySlow;
            }
            else if (parameter.Contains("slowest"))
            {
                speed = ParseSpeed.Slowest;
            }
            else if (parameter.Contains("slow"))
            {
                speed = ParseSpeed.Slow;
            }
            else if (parameter.Contains("veryfast"))
            {
                speed = ParseSpeed.VeryFast;
            }
            else if (parameter.Contains("fast"))
            {
                speed = ParseSpeed.Fast;
            }

            return speed;
        }

        /// <summary>
        /// Matched by substring in the order pyre, flashback, default. Anything else, such as
        /// "black", gives opaque black.
        /// </summary>
        private Color GetColorFromParameter(string parameter)
        {
            var color = Color.black;

            if (parameter.Contains("pyre"))
            {
                color = pyreColor;
            }
            else if (parameter.Contains(CommandFlashback))
            {
                color = flashbackColor;
            }
            else if (parameter.Contains("default"))
            {
                color = defaultColor;
            }

            return color;
        }

        /// <summary>
        /// Scales Time.deltaTime in the animation loops. Fast at 2 finishes a 0.5 s fade in 0.25 s,
        /// and Slowest at 0.00001 would stretch that fade to 50,000 s.
        /// </summary>
        private float GetMultiplierFromParseSpeed(ParseSpeed parseSpeed)
        {
            return parseSpeed switch
            {
                ParseSpeed.VeryFast => 4f,
                ParseSpeed.Fast => 2f,
                ParseSpeed.Slow => 0.5f,
                ParseSpeed.VerySlow => 0.25f,
                ParseSpeed.Slowest => 0.00001f,
                _ => 1f,
            };
        }

        /// <summary>
        /// Parameters are an id, a side and an optional options word. The command places the
        /// portrait at the spot, optionally flips it, then fades it in along characterFadeGradient
        /// tinted white for setactive, black for silhouette, or inactiveColor.
        /// </summary>
        private IEnumerator ParseCommand_Char(IReadOnlyList<string> parameters)
        {
            if (parameters.Count >= 2)
            {
                var id = parameters[0];
                var dialogueSide = GetDialogueSideFromString(parameters[1]);
                bool flip = false;
                var parseSpeed = ParseSpeed.Default;
                bool silhouette = false;
                bool longFade = false;
                bool setActive = false;

                if (parameters.Count >= 3)
                {
                    // All options are substrings of the third parameter, so one word can combine
                    // several, for example "flip_silhouette_fast".
                    flip = parameters[2].Contains(CommandFlip);
                    parseSpeed = GetParseSpeedFromParameter(parameters[2]);
                    silhouette = parameters[2].Contains("silhouette");
                    longFade = parameters[2].Contains(CommandLongFade);
                    setActive = parameters[2].Contains(CommandSetActive);
                }

                if (instantiatedCharacters.TryGetValue(id, out var entry))
                {
                    // find the correct spot
                    CharacterDialogueCharacter spot = dialogueCharacters.Find(d => d.GetDialogueSide() == dialogueSide);
                    if (spot != null)
                    {
                        float ms = 0f;

                        // The portrait is placed at the spot before the fade, so it appears in
                        // place at the gradient's start color.
                        spot.SetCharacterRectTransform(entry.rect);
                        spot.SetSpeakerLabelPosition((RectTransform)speakerLabelContainer.transform);

                        var fadeDuration = characterFadeDuration;

                        if (flip)
                        {
                            var scale = entry.rect.localScale.x;
                            // Flipping resets the y and z scale to 1, replacing any inactive scale
                            // set earlier.
                            entry.rect.localScale = new Vector3(-scale, 1f, 1f);
                        }

                        if (longFade)
                        {
                            fadeDuration = longcharacterFadeDuration;
                        }

                        if (entry.image != null)
                        {
                            Color multiplier;

                            // setactive turns on the silhouette flag, which SetSpeaker and
                            // silhouettefadeout read as keep-white. The tuple is written back
                            // because it is a value type.
                            if (setActive)
                            {
                                multiplier = Color.white;
                                var updatedEntry = instantiatedCharacters[id];
                                updatedEntry.silhouette = true;
                                instantiatedCharacters[id] = updatedEntry;
                            }
                            else
                            {
                                multiplier = inactiveColor;
                            }

                            // silhouette overrides setactive's tint: multiplying by black zeroes
                            // the color channels and keeps the gradient's alpha.
                            if (silhouette)
                            {
                                multiplier = Color.black;
                            }

                            entry.image.color = characterFadeGradient.Evaluate(0f) * multiplier;
                            while (ms < fadeDuration)
                            {
                                // Instant or an input skip leaves the loop at once, and the line
                                // after the loop applies the final gradient color in every case.
                                if (skipManualCoroutines || parseSpeed == ParseSpeed.Instant)
                                {
                                    break;
                                }

                                yield return null;
                                // Example: at default speed with fadeDuration 0.2, a 60 fps frame
                                // adds about 0.0167, so the fade takes about 12 frames.
                                ms += Time.deltaTime * GetMultiplierFromParseSpeed(parseSpeed);
                                entry.image.color = characterFadeGradient.Evaluate(Mathf.Clamp01(ms / fadeDuration)) * multiplier;
                            }

                            entry.image.color = characterFadeGradient.Evaluate(1f) * multiplier;
                        }
                    }
                    else
                    {
                        LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"char: Cannot find matching GO for {nameof(DialogueSide)} [DDI]{dialogueSide} in {debugLogDialogueDataName}");
                    }
                }
                else
                {
                    LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"char: Cannot find character of string ID [DDI]{id} in {debugLogDialogueDataName}");
                }
            }
            else
            {
                LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"char: Command expects 2 params, but has [DDI]{parameters.Count} in {debugLogDialogueDataName}");
            }
        }

        private IEnumerator ParseCommand_Clear(IReadOnlyList<string> parameters)
        {
            // Hides the text box and speaker label without touching portraits, backgrounds or
            // overlays.
            dialogueContainer.alpha = 0f;
            dialogueText.SetTextSafe(string.Empty);
            SetSpeaker(null, null);

            yield break;
        }

        /// <summary>
        /// Takes the overlay from opaque to transparent in the named color, revealing the scene.
        /// For example, "pyre_longfade" uses pyreColor over longOverallFadeDuration.
        /// </summary>
        private IEnumerator ParseCommand_Fadein(IReadOnlyList<string> parameters)
        {
            if (parameters.Count >= 1)
            {
                var ms = 0f;
                var visibleColor = GetColorFromParameter(parameters[0]);
                var invisibleColor = new Color(visibleColor.r,visibleColor.g, visibleColor.b, 0f);
                var parseSpeed = GetParseSpeedFromParameter(parameters[0]);
                var longFade = parameters[0].Contains(CommandLongFade);
                var fadeDuration = overallFadeDuration;

                if (longFade)
                {
                    fadeDuration = longOverallFadeDuration;
                }

                fade.color = visibleColor;

                while (ms < fadeDuration)
                {
                    if (skipManualCoroutines || parseSpeed == ParseSpeed.Instant)
                    {
                        break;
                    }
                    
                    yield return null;

                    ms += Time.deltaTime * GetMultiplierFromParseSpeed(parseSpeed);
                    float time = easeCurve.Evaluate(Mathf.Clamp01(ms / fadeDuration));
                    // The ease weight moves the color from visible toward invisible; only the
                    // alpha changes.
                    fade.color = Color.Lerp(visibleColor, invisibleColor, time);
                }

                fade.color = invisibleColor;
            }
            else
            {
                LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"fadein: Command expects 1 param, but has [DDI]{parameters.Count} in {debugLogDialogueDataName}");
            }
        }

        /// <summary>
        /// Mirrors fadein, ending with the overlay opaque until a later fadein or Clear.
        /// </summary>
        private IEnumerator ParseCommand_Fadeout(IReadOnlyList<string> parameters)
        {
            if (parameters.Count >= 1)
            {
                var ms = 0f;
                var visibleColor = GetColorFromParameter(parameters[0]);
                var invisibleColor = new Color(visibleColor.r, visibleColor.g, visibleColor.b, 0f);
                var parseSpeed = GetParseSpeedFromParameter(parameters[0]);
                var longFade = parameters[0].Contains(CommandLongFade);
                var fadeDuration = overallFadeDuration;

                if (longFade)
                {
                    fadeDuration = longOverallFadeDuration;
                }

                fade.color = invisibleColor;

                while (ms < fadeDuration)
                {
                    if (skipManualCoroutines || parseSpeed == ParseSpeed.Instant)
                    {
                        break;
                    }

                    yield return null;

                    ms += Time.deltaTime * GetMultiplierFromParseSpeed(parseSpeed);
                    float time = easeCurve.Evaluate(Mathf.Clamp01(ms / fadeDuration));
                    fade.color = Color.Lerp(invisibleColor, visibleColor, time);
                }

                fade.color = visibleColor;

            }
            else
            {
                LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"fadeout: Command expects 1 param, but has [DDI]{parameters.Count} in {debugLogDialogueDataName}");
            }
        }

        private IEnumerator ParseCommand_Flashback(IReadOnlyList<string> parameters)
        {
            if (parameters.Count >= 1)
            {
                // The color is set on every call while the active state toggles, so consecutive
                // flashback commands alternate on and off.
                flashback.color = GetColorFromParameter(parameters[0]);
                flashback.gameObject.SetActive(!flashback.gameObject.activeSelf);
            }
            else
            {
                LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"flashback: Command expects 1 param, but has [DDI]{parameters.Count} in {debugLogDialogueDataName}");
            }

            yield break;
        }

        private IEnumerator ParseCommand_Flip(IReadOnlyList<string> parameters)
        {
            if (parameters.Count >= 1)
            {
                var id = parameters[0];

                if (instantiatedCharacters.TryGetValue(id, out var entry))
                {
                    // Negates only the x scale and keeps y and z, unlike the flip option of char
                    // and move.
                    float scale = entry.rect.localScale.x;
                    entry.rect.localScale = new Vector3(-scale, entry.rect.localScale.y, entry.rect.localScale.z);
                }
                else
                {
                    LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"flip: Cannot find character of string ID [DDI]{id} in {debugLogDialogueDataName}");
                }
            }
            else
            {
                LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"flip: Command expects 1 param, but has [DDI]{parameters.Count} in {debugLogDialogueDataName}");
            }

            yield break;
        }

        private IEnumerator ParseCommand_Hidename(IReadOnlyList<string> parameters)
        {
            // Read in the same phrase's speaker step, which runs after all of its commands.
            useHiddenName = true;
            yield break;
        }

        /// <summary>
        /// Fades the portrait out and parks it under offscreenParent with zero offsets. It stays
        /// registered, so a later char can bring it back.
        /// </summary>
        private IEnumerator ParseCommand_Leave(IReadOnlyList<string> parameters)
        {
            if (parameters.Count >= 1)
            {
                var id = parameters[0];
                var parseSpeed = ParseSpeed.Default;

                if (parameters.Count >= 2)
                {
                    parseSpeed = GetParseSpeedFromParameter(parameters[1]);
                }

                if (instantiatedCharacters.TryGetValue(id, out var entry))
                {
                    float ms = 0f;

                    if (entry.image != null)
                    {
                        entry.image.color = characterFadeGradient.Evaluate(1f) * inactiveColor;
                        // Always uses characterFadeDuration; this command reads no longfade
                        // option.
                        while (ms < characterFadeDuration)
                        {
                            if (skipManualCoroutines || parseSpeed == ParseSpeed.Instant)
                            {
                                break;
                            }
                            
                            yield return null;

                            ms += Time.deltaTime * GetMultiplierFromParseSpeed(parseSpeed);
                            entry.image.color = characterFadeGradient.Evaluate(1f - Mathf.Clamp01(ms / characterFadeDuration)) * inactiveColor;
                        }
                        entry.image.color = characterFadeGradient.Evaluate(0f) * inactiveColor;
                    }

                    var characterTransformRoot = entry.rect;
                    // The move offscreen happens after the fade, including a skipped fade.
                    characterTransformRoot.SetParent(offscreenParent);
                    characterTransformRoot.localPosition = Vector3.zero;
                    characterTransformRoot.offsetMin = Vector2.zero;
                    characterTransformRoot.offsetMax = Vector2.zero;
                }
                else
                {
                    LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"leave: Cannot find character of string ID [DDI]{id} in {debugLogDialogueDataName}");
                }
            }
            else
            {
                LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"leave: Command expects 1 param, but has [DDI]{parameters.Count} in {debugLogDialogueDataName}");
            }
        }

        /// <summary>
        /// Slides the portrait from its current world position to the spot's, then places it at the
        /// spot and optionally flips it.
        /// </summary>
        private IEnumerator ParseCommand_Move(IReadOnlyList<string> parameters)
        {
            if (parameters.Count >= 2)
            {
                var id = parameters[0];
                var dialogueSide = GetDialogueSideFromString(parameters[1]);
                bool flip = false;
                var parseSpeed = ParseSpeed.Default;

                if (parameters.Count >= 3)
                {
                    flip = parameters[2].Contains(CommandFlip);
                    parseSpeed = GetParseSpeedFromParameter(parameters[2]);
                }

                if (instantiatedCharacters.TryGetValue(id, out var entry))
                {
                    // find the correct spot
                    CharacterDialogueCharacter spot = dialogueCharacters.Find(d => d.GetDialogueSide() == dialogueSide);
                    if (spot != null)
                    {
                        float ms = 0f;
                        Vector2 currPos = entry.rect.position;
                        Vector2 goalPos = spot.GetRectTransform().position;
                        entry.rect.position = currPos;
                        while (ms < characterMoveDuration)
                        {
                            if (skipManualCoroutines || parseSpeed == ParseSpeed.Instant)
                            {
                                break;
                            }
                            
                            yield return null;

                            ms += Time.deltaTime * GetMultiplierFromParseSpeed(parseSpeed);
                            var time = easeCurve.Evaluate(Mathf.Clamp01(ms / characterMoveDuration));
                            var timeY = characterMoveCurveY.Evaluate(Mathf.Clamp01(ms / characterMoveDuration));
                            var goto_ = Vector2.Lerp(currPos, goalPos, time);
                            // The y coordinate is the interpolated y multiplied by the second
                            // curve. With default curves, when both reach 0.5, y is half of the
                            // midpoint y.
                            goto_.y *= timeY;
                            entry.rect.position = goto_;
                        }

                        // SetCharacterRectTransform sets the final placement, so the interpolated
                        // position only shows during the slide.
                        spot.SetCharacterRectTransform(entry.rect);
                        spot.SetSpeakerLabelPosition((RectTransform)speakerLabelContainer.transform);
                        if (flip)
                        {
                            var scale = entry.rect.localScale.x;
                            entry.rect.localScale = new Vector3(-scale, 1f, 1f);
                        }
                    }
                    else
                    {
                        LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"move: Cannot find matching GO for {nameof(DialogueSide)} [DDI]{dialogueSide} in {debugLogDialogueDataName}");
                    }
                }
                else
                {
                    LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"move: Cannot find character of string ID [DDI]{id} in {debugLogDialogueDataName}");
                }
            }
            else
            {
                LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"move: Command expects 2 params, but has [DDI]{parameters.Count} in {debugLogDialogueDataName}");
            }
        }

        /// <summary>
        /// The parameter is whole milliseconds: "1500" waits 1.5 s, ending early once
        /// skipManualCoroutines is set. Convert.ToInt32 throws on non-integer text.
        /// </summary>
        private IEnumerator ParseCommand_Wait(IReadOnlyList<string> parameters)
        {
            if (parameters.Count >= 1)
            {
                // milliseconds to seconds
                int delay = Convert.ToInt32(parameters[0]);
                yield return new ManualCoroutine.WaitForSecondsOrCondition(delay / 1000f, () => skipManualCoroutines);
            }
            else
            {
                LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"wait: Command expects 1 param, but has [DDI]{parameters.Count} in {debugLogDialogueDataName}");
            }
        }

        /// <summary>
        /// Fades along silhouetteFadeGradient, tinted white for portraits with the silhouette flag
        /// and inactiveColor otherwise. The portrait stays where it is.
        /// </summary>
        private IEnumerator ParseCommand_SilhouetteFadeOut(IReadOnlyList<string> parameters)
        {
            if (parameters.Count >= 1)
            {
                var id = parameters[0];
                var parseSpeed = ParseSpeed.Default;
                bool longFade = false;

                if (parameters.Count >= 2)
                {
                    parseSpeed = GetParseSpeedFromParameter(parameters[1]);
                    longFade = parameters[1].Contains(CommandLongFade);
                }

                if (instantiatedCharacters.TryGetValue(id, out var entry))
                {
                    float ms = 0f;

                    var fadeDuration = characterFadeDuration;

                    if (longFade)
                    {
                        fadeDuration = longcharacterFadeDuration;
                    }

                    if (entry.image != null)
                    {
                        entry.image.color = silhouetteFadeGradient.Evaluate(0f) * (entry.silhouette ? Color.white : inactiveColor);
                        while (ms < fadeDuration)
                        {
                            if (skipManualCoroutines || parseSpeed == ParseSpeed.Instant)
                            {
                                break;
                            }
                            
                            yield return null;

                            ms += Time.deltaTime * GetMultiplierFromParseSpeed(parseSpeed);
                            entry.image.color = silhouetteFadeGradient.Evaluate(Mathf.Clamp01(ms / fadeDuration)) * (entry.silhouette ? Color.white : inactiveColor);
                        }
                        entry.image.color = silhouetteFadeGradient.Evaluate(1f) * (entry.silhouette ? Color.white : inactiveColor);
                    }
                }
                else
                {
                    LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"flip: Cannot find character of string ID [DDI]{id} in {debugLogDialogueDataName}");
                }
            }
            else
            {
                LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"flip: Command expects 1 param, but has [DDI]{parameters.Count} in {debugLogDialogueDataName}");
            }
        }

        /// <summary>
        /// Opens the FMV screen, passes it the file name once it opens, and holds the phrase until
        /// that screen is inactive. CleanupPhrase also deactivates it at phrase end.
        /// </summary>
        private IEnumerator ParseCommand_PlayFmv(IReadOnlyList<string> parameters)
        {
            if (parameters.Count < 1)
            {
                Log.Warning(LogGroups.Dialogue, "Dialogue playfmv command doesn't have an fmv file parameter");
                yield break;
            }

            if (String.IsNullOrEmpty(parameters[0]))
            {
                Log.Warning(LogGroups.Dialogue, "Dialogue playfmv command has an empty fmv file name");
                yield break;
            }

            var screenOpened = false;
            screenManager.SetScreenActive(ScreenName.DialogueFmv, true, (screen) => {
                screenOpened = true;
                if(screen is DialogueFmvScreen fmvScreen)
                    fmvScreen.SetFmv(parameters[0]);
            });

            while (!screenOpened)
                yield return null;

            while (screenManager.GetScreenActive(ScreenName.DialogueFmv))
                yield return null;
        }

        private IEnumerator ParseCommand_NextPhrase(IReadOnlyList<string> parameters)
        {
            // Forces the advance while no text has finished. This also sets skipManualCoroutines,
            // so later commands in the same phrase finish at once.
            SkipAnimationOrAdvanceDialogue(true);
            yield break;
        }

        private IEnumerator ParseCommand_ChangeBackground(IReadOnlyList<string> parameters)
        {
            // A missing first parameter gives an empty id, and an id without an instance leaves
            // the background root empty.
            var id = parameters.HasIndex(0) ? parameters[0] : String.Empty;
            float fadeSpeed = 0f;

            if (parameters.Count >= 2)
            {
                // The fade speed is read from the second parameter. SetBackground takes the DOColor
                // duration, so the 1 s fade is divided by the speed: Fast gives 0.5 s and VeryFast
                // 0.25 s.
                var parseSpeed = GetParseSpeedFromParameter(parameters[1]);
                if (parseSpeed != ParseSpeed.Instant)
                {
                    // Instant leaves fadeSpeed at 0, which skips the fade. Slowest, as in the fade
                    // and move loops, holds the fade for as long as the dialogue lasts.
                    fadeSpeed = 1f / GetMultiplierFromParseSpeed(parseSpeed);
                }
            }

            SetBackground(id, fadeSpeed);

            yield break;
        }

        private IEnumerator ParseCommand_PlayMusic(IReadOnlyList<string> parameters)
        {
            // A missing name gives an empty string, which is passed to PlayMusic as is.
            var musicName = parameters.HasIndex(0) ? parameters[0] : String.Empty;
            float xfadeTime = allGameManagers.GetSaveManager().GetBalanceData().GetDialogueMusicCrossFadeTimeSecs();

            // The second parameter overrides the cross-fade seconds from balance data; "2.5"
            // cross-fades over 2.5 s.
            if (parameters.Count >= 2)
            {
                // Convert.ToDecimal parses with the invariant culture, so "1.5" does not depend on
                // the locale's decimal separator. Non-numeric text throws inside the coroutine.
                xfadeTime = (float)Convert.ToDecimal(parameters[1], CultureInfo.InvariantCulture);
            }

            allGameManagers.GetSoundManager().PlayMusic(musicName, xfadeTime);

            yield break;
        }

        private IEnumerator ParseCommand_StopMusic(IReadOnlyList<string> parameters)
        {
            float xfadeTime = allGameManagers.GetSaveManager().GetBalanceData().GetDialogueMusicCrossFadeTimeSecs();

            // The first parameter, when present, gives the fade-out seconds, parsed the same way
            // as playbg's.
            if (parameters.Count >= 1)
            {
                xfadeTime = (float)Convert.ToDecimal(parameters[0], CultureInfo.InvariantCulture);
            }

            allGameManagers.GetSoundManager().StopMusic(xfadeTime);

            yield break;
        }

        /// <summary>
        /// Parameters are an id and a word that activates the portrait when it contains "true"; any
        /// other word deactivates it. The command updates the silhouette flag and tweens tint, blur
        /// and scale toward the active or inactive look.
        /// </summary>
        private IEnumerator ParseCommand_SetActive(IReadOnlyList<string> parameters)
        {
            if (parameters.Count >= 2)
            {
                var id = parameters[0];

                bool setActive = false;
                setActive = parameters[1].Contains("true");

                if (instantiatedCharacters.TryGetValue(id, out var entry))
                {
                    // set character as silhouette
                    entry.silhouette = setActive;
                    // Written back because the tuple is a value type; otherwise the flag change
                    // would be lost.
                    instantiatedCharacters[id] = entry;

                    if (entry.image != null)
                    {
                        // An image tinted exactly inactiveColor needs a color tween only when
                        // activating, and any other tint only when deactivating. The blur tweens
                        // to its target in every case.
                        if (entry.image.color == inactiveColor)
                        {
                            if (setActive)
                            {
                                entry.image.DOColor(Color.white, tweenDuration);
                                entry.imageMaterial?.DOFloat(0f, "_BlurRadius", tweenDuration);
                            }
                            else
                            {
                                entry.imageMaterial?.DOFloat(inactiveBlurRadius, "_BlurRadius", tweenDuration);
                            }
                        }
                        else
                        {
                            if (setActive)
                            {
                                entry.imageMaterial?.DOFloat(0f, "_BlurRadius", tweenDuration);
                            }
                            else
                            {
                                entry.image.DOColor(inactiveColor, tweenDuration);
                                entry.imageMaterial?.DOFloat(inactiveBlurRadius, "_BlurRadius", tweenDuration);
                            }
                        }

                        // Sets _BlurEnable on the portrait's own material copy, when one exists.
                        entry.imageMaterial?.SetInteger("_BlurEnable", 1);

                        componentsWithTweens.Add(entry.image);
                    }

                    var characterTransformRoot = entry.rect;
                    // Same scaling rule as SetSpeaker: full scale when active, inactiveScale
                    // otherwise, with the x sign kept.
                    var scale = setActive ? 1f : inactiveScale;
                    float flip = characterTransformRoot.localScale.x > 0 ? 1f : -1f;
                    characterTransformRoot.localScale = new Vector3(scale * flip, scale, scale);
                }
                else
                {
                    LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"flip: Cannot find character of string ID [DDI]{id} in {debugLogDialogueDataName}");
                }
            }
            else
            {
                LansaLix.Logging.Log.Error(LogGroups.Dialogue, $"setactive: Command expects 1 param, but has [DDI]{parameters.Count} in {debugLogDialogueDataName}");
            }

            yield break;
        }
    }
}
