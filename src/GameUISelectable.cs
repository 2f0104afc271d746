using LansaLix;
using UnityEngine;

/// <summary>
/// A selectable UI element: it can be made interactable or not, and reports itself as the triggered
/// UI component when the player uses it.
/// </summary>
public class GameUISelectable : MonoBehaviour, IGameUIComponent
{
	[SerializeField]
	private SoundManager.ButtonAudioType highlightedAudioType = SoundManager.ButtonAudioType.Normal;

	[SerializeField]
	private SoundManager.ButtonAudioType selectedAudioType = SoundManager.ButtonAudioType.Normal;

	[SerializeField]
	private string selectedCustomTrigger;

	public bool interactable { get; set; } = true;

	public bool IsInteractable()
	{
		return interactable && isActiveAndEnabled;
	}

	public void Select()
	{
		InputManager.Inst?.SelectGameUIComponent(this);
	}

	public bool IsGameUIComponent(Component component)
	{
		return component != null && component.gameObject == gameObject;
	}

	public T GetUISubComponent<T>() where T : Component
	{
		T subComponent = GetComponent<T>();
		return subComponent != null ? subComponent : GetComponentInParent<T>();
	}

	public SoundManager.ButtonAudioType GetButtonHighlightedAudioType()
	{
		return highlightedAudioType;
	}

	public SoundManager.ButtonAudioType GetButtonSelectedAudioType()
	{
		return selectedAudioType;
	}

	public string GetButtonSelectedCustomTrigger()
	{
		return selectedCustomTrigger;
	}

	public override string ToString()
	{
		return name;
	}
}
