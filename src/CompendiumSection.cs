using LansaLix;
using UnityEngine;

/// <summary>
/// One section (tab) of the logbook. It initializes once, when it is first opened with the
/// managers it needs, and hands the screen's input to its own controls.
/// </summary>
public abstract class CompendiumSection : MonoBehaviour, IClient
{
	[SerializeField]
	protected FocusableNavigationLayer mainNavLayer;

	protected SaveManager saveManager;
	protected MetagameSaveData metagameSave;
	protected AssetLoadingManager assetLoadingManager;
	protected SoundManager soundManager;
	protected ScreenManager screenManager;
	protected CompendiumScreen compendiumScreen;

	private bool initialized;

	/// <summary>
	/// Runs as the section is first shown, so the managers are there when Open initializes it.
	/// </summary>
	protected virtual void Awake()
	{
		compendiumScreen = GetComponentInParent<CompendiumScreen>();
		DepInjector.AddClient(this);
	}

	protected virtual void OnDestroy()
	{
		RemoveListeners();
		DepInjector.Remove<CompendiumSection>(this);
	}

	public void NewProviderAvailable(IProvider newProvider)
	{
		if (DepInjector.MapProvider(newProvider, ref saveManager))
		{
			metagameSave = saveManager.GetMetagameSave();
		}
		DepInjector.MapProvider(newProvider, ref assetLoadingManager);
		DepInjector.MapProvider(newProvider, ref soundManager);
		DepInjector.MapProvider(newProvider, ref screenManager);
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		if (DepInjector.UnmapProvider(removeProvider, ref saveManager))
		{
			metagameSave = null;
		}
		DepInjector.UnmapProvider(removeProvider, ref assetLoadingManager);
		DepInjector.UnmapProvider(removeProvider, ref soundManager);
		DepInjector.UnmapProvider(removeProvider, ref screenManager);
	}

	public virtual void Open(bool openedFromGameplay)
	{
		gameObject.SetActive(true);
		if (!initialized)
		{
			initialized = true;
			InitializeImpl();
		}
	}

	public virtual void Close()
	{
		gameObject.SetActive(false);
	}

	protected abstract void InitializeImpl();

	public virtual void RemoveListeners()
	{
	}

	public virtual IGameUIComponent GetDefaultGameUISelectable()
	{
		return null;
	}

	public virtual bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		return false;
	}
}
