using TMPro;
using UnityEngine;

/// <summary>
/// A unit's health and armor, as numbers; while a card is previewed it shows what the play would
/// leave.
/// </summary>
public class HealthBarUI : MonoBehaviour
{
	public enum HealthColor
	{
		Normal,
		Heal,
		Damage,
	}

	public struct HealthPreviewParameters
	{
		public int damageDealt;
		public bool willDie;
		public bool willDespawn;
		public bool willBeEaten;
		public bool willBurnout;
		public bool willBeSacrifice;
		public bool stateHasChanged;
	}

	[SerializeField]
	private TextMeshProUGUI healthLabel;

	[SerializeField]
	private TextMeshProUGUI previewLabel;

	private bool modifiable = true;
	private bool showMaxHp;
	private int shownHp;
	private int shownArmor;
	private int shownMaxHp;
	private bool shownArmorVisible;

	/// <summary>
	/// The numbers change at once, so the bar never is.
	/// </summary>
	public bool IsTweening()
	{
		return false;
	}

	public void SetModifiable(bool setModifiable)
	{
		modifiable = setModifiable;
	}

	/// <summary>
	/// The health shown changes at once to or from current/max.
	/// </summary>
	public void SetShowMaxHp(bool show)
	{
		showMaxHp = show;
		SetHealth(shownHp, shownArmor, shownMaxHp, shownArmorVisible);
	}

	public void SetHealth(int hp, int armor, int maxHp, bool showArmor)
	{
		if (!modifiable)
		{
			return;
		}
		(shownHp, shownArmor, shownMaxHp, shownArmorVisible) = (hp, armor, maxHp, showArmor);
		string health = showMaxHp ? $"{hp}/{maxHp}" : hp.ToString();
		healthLabel.SetTextSafe(showArmor ? $"{health} [{armor}]" : health);
	}

	public void SetCurrentHealthColor(HealthColor setHealthColor, HealthColor setArmorColor)
	{
	}

	public void EnableHealthPreview(HealthPreviewParameters parameters)
	{
		previewLabel.SetTextSafe(parameters.willDie ? "dies" : parameters.damageDealt != 0 ? $"{-parameters.damageDealt:+#;-#;0}" : string.Empty);
	}

	public void ShowDefaultHealthPreview()
	{
		previewLabel.SetTextSafe(string.Empty);
	}

	public void DisableHealthPreview()
	{
		previewLabel.SetTextSafe(string.Empty);
	}
}
