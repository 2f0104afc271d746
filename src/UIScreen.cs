using System.Collections;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The base of every screen. A screen registers with the screen manager as soon as it has one, and
/// stays hidden until the manager opens it. It initializes each time it opens, the first time
/// CanInitialize holds while it is open.
/// </summary>
public abstract class UIScreen : MonoBehaviour, IClient, IScreen
{
	[SerializeField]
	protected CanvasScaler canvasScaler;

	/// <summary>
	/// The fade a screen shows while it hands over to another one.
	/// </summary>
	[SerializeField]
	protected GameObject screenTransition;

	protected ScreenManager screenManager;
	protected SoundManager soundManager;
	protected InputManager inputManager;
	protected AllGameManagers allGameManagers;
	protected AssetLoadingManager assetLoadingManager;

	protected readonly List<FocusableNavigationLayer> navigationLayerStack = new List<FocusableNavigationLayer>();

	protected bool initialized;
	private bool registered;
	private bool screenActive;
	private bool interactable = true;
	private bool navigationAllowed = true;

	public abstract ScreenName GetScreenName();

	public virtual ScreenManager.ScreenPriority GetScreenPriority()
	{
		return ScreenManager.ScreenPriority.Default;
	}

	public virtual Hud.State GetHudState()
	{
		return Hud.State.NONE;
	}

	protected virtual void Start()
	{
		DepInjector.AddClient(this);
	}

	protected virtual void OnDestroy()
	{
		screenManager?.UnregisterScreen(this);
		DepInjector.Remove<UIScreen>(this);
	}

	protected virtual void Update()
	{
		TryRegister();
		TryInitialize();
	}

	/// <summary>
	/// Initializes now if the screen is open, not yet initialized and CanInitialize holds.
	/// </summary>
	protected void TryInitialize()
	{
		if (!initialized && screenActive && CanInitialize())
		{
			initialized = true;
			Initialize();
		}
	}

	public virtual void NewProviderAvailable(IProvider newProvider)
	{
		DepInjector.MapProvider(newProvider, ref screenManager);
		DepInjector.MapProvider(newProvider, ref soundManager);
		DepInjector.MapProvider(newProvider, ref inputManager);
		DepInjector.MapProvider(newProvider, ref allGameManagers);
		DepInjector.MapProvider(newProvider, ref assetLoadingManager);
	}

	public virtual void NewProviderFullyInstalled(IProvider newProvider)
	{
		TryRegister();
	}

	/// <summary>
	/// Registration waits until CanRegister holds, after every manager the screen maps has had its
	/// turn, or, for a screen whose NewProviderFullyInstalled doesn't reach this one, until its first
	/// Update. A screen that the manager doesn't open at once is hidden.
	/// </summary>
	private void TryRegister()
	{
		if (!registered && CanRegister())
		{
			registered = true;
			screenManager.RegisterScreen(this);
			if (!screenManager.GetScreenActive(GetScreenName()))
			{
				screenActive = false;
				gameObject.SetActive(false);
			}
		}
	}

	protected virtual bool CanRegister()
	{
		return screenManager != null;
	}

	public virtual void ProviderRemoved(IProvider removeProvider)
	{
		DepInjector.UnmapProvider(removeProvider, ref screenManager);
		DepInjector.UnmapProvider(removeProvider, ref soundManager);
		DepInjector.UnmapProvider(removeProvider, ref inputManager);
		DepInjector.UnmapProvider(removeProvider, ref allGameManagers);
		DepInjector.UnmapProvider(removeProvider, ref assetLoadingManager);
	}

	/// <summary>
	/// What a screen shows comes from the user's saves, so it initializes once they have loaded.
	/// </summary>
	protected virtual bool CanInitialize()
	{
		SaveManager saveManager = allGameManagers?.GetSaveManager();
		return screenManager != null && (saveManager == null || saveManager.UserState != SaveManagerUserState.UserLoading);
	}

	protected virtual void Initialize()
	{
	}

	public bool IsInitialized()
	{
		return initialized;
	}

	public bool IsScreenActive()
	{
		return screenActive;
	}

	/// <summary>
	/// An opened screen tries to initialize each frame until it can, even when a subclass's own
	/// Update hides this one. Each opening initializes it afresh, as a newly loaded screen.
	/// </summary>
	public virtual void SetScreenActive(bool active)
	{
		screenActive = active;
		gameObject.SetActive(active);
		if (!active)
		{
			initialized = false;
		}
		else if (!initialized)
		{
			StartCoroutine(TryInitializeEachFrame());
		}
	}

	private IEnumerator TryInitializeEachFrame()
	{
		while (!initialized && screenActive)
		{
			yield return null;
			TryInitialize();
		}
	}

	public bool IsInteractable()
	{
		return interactable;
	}

	public virtual void SetScreenInteractable(bool setInteractable)
	{
		interactable = setInteractable;
		ToggleScreenNavigation(setInteractable);
	}

	protected virtual void ToggleScreenNavigation(bool canNavigate)
	{
		navigationAllowed = canNavigate;
	}

	public bool AllowUINavigation()
	{
		return screenActive && interactable && navigationAllowed;
	}

	/// <summary>
	/// A layer pushed over the screen (an open dialog) takes the focus until it is popped.
	/// </summary>
	protected void PushNavigationLayer(FocusableNavigationLayer layer)
	{
		navigationLayerStack.Remove(layer);
		navigationLayerStack.Add(layer);
	}

	protected void PopNavigationLayer(FocusableNavigationLayer layer)
	{
		navigationLayerStack.Remove(layer);
	}

	public bool IsLayerNavigatable(FocusableNavigationLayer layer)
	{
		return navigationLayerStack.Count == 0 ? AllowUINavigation() : navigationLayerStack[navigationLayerStack.Count - 1] == layer;
	}

	/// <summary>
	/// A screen that blocks interactions keeps input from the screens below it.
	/// </summary>
	public virtual bool DoesBlockInteractions()
	{
		return GetScreenPriority() != ScreenManager.ScreenPriority.Bottom;
	}

	/// <summary>
	/// Completes the screen: the manager closes it and runs its completion callbacks.
	/// </summary>
	public virtual void Close()
	{
		screenManager?.SetScreenActive(GetScreenName(), false);
	}

	public virtual void OnLanguageChanged()
	{
	}

	public virtual void OnInputModeChanged(InputDeviceType deviceID, InputDeviceType previousdeviceID)
	{
	}

	/// <summary>
	/// Highlights the focused card of a layout; focusing none lets the layout lay its cards out
	/// again. loreTooltipSetting says whether the card's lore tooltip shows.
	/// </summary>
	public static void FocusCardInLayoutGroup(CardUI focusedCard, LayoutGroupReplacementElement layoutGroup, CardTooltipContainer.LoreTooltipSetting loreTooltipSetting = CardTooltipContainer.LoreTooltipSetting.Preferences)
	{
		if (focusedCard != null)
		{
			focusedCard.SetEdgeFxActive(CardUI.EdgeHighlight.Selected);
		}
		else
		{
			layoutGroup?.EnableLayoutGroup();
		}
	}

	/// <summary>
	/// A unit shown on a screen (a champion, a logbook entry), built from the prefab under parent
	/// and set up from its data without joining a battle. A prefab that is only a look, with no unit
	/// on it, gets the unit of its team's template.
	/// </summary>
	public CharacterState InstantiateCharacter(CharacterData characterData, Transform parent, bool _isEnemyTeam, GameObject characterPrefab, List<RimLight> rimLights)
	{
		CharacterManager team = _isEnemyTeam ? allGameManagers.GetMonsterManager() : allGameManagers.GetHeroManager();
		CharacterState template = characterPrefab.GetComponent<CharacterState>() ?? team.GetCharacterPrefab();
		CharacterState character = Instantiate(template, parent);
		character.name = characterData.name;
		character.gameObject.SetActive(true);
		character.InitialSetup(new CharacterState.CharacterStateSetup
		{
			characterData = characterData,
			originalCharacterData = characterData,
			characterTeam = _isEnemyTeam ? Team.Type.Monsters : Team.Type.Heroes,
			characterSprite = characterData.GetCharacterSprite(),
			allGameManagers = allGameManagers,
		});
		return character;
	}

	public virtual IGameUIComponent GetDefaultGameUISelectable()
	{
		return navigationLayerStack.Count > 0 ? navigationLayerStack[navigationLayerStack.Count - 1].GetDefaultGameSelectable() : null;
	}

	public virtual bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		return false;
	}
}
