/*
 * Set builds the label text and reads two flags set beforehand: while modifiable is false it
 * leaves the label as it is, and showMaxAttack adds the unreduced attack.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// A unit's attack, with the number of attacks when it strikes more than once.
/// </summary>
public class PrimaryAbilityDisplay : MonoBehaviour
{
	public enum AttackColor
	{
		Normal,
		Increase,
		Decrease,
	}

	[SerializeField]
	private TextMeshProUGUI attackLabel;

	private bool modifiable = true;
	private bool showMaxAttack;

	public void SetModifiable(bool setModifiable)
	{
		modifiable = setModifiable;
	}

	public void SetShowMaxAttack(bool show)
	{
		showMaxAttack = show;
	}

	public void Set(bool canAttack, int attack, int numAttacks, int unmodifiedAttack, AttackColor color)
	{
		if (!modifiable)
		{
			return;
		}
		// For example, attack 3 with unmodifiedAttack 5 and showMaxAttack on gives "3/5", and with
		// numAttacks 2 the label reads "3/5x2"; a unit that cannot attack gets an empty label.
		string shown = showMaxAttack && unmodifiedAttack > attack ? $"{attack}/{unmodifiedAttack}" : attack.ToString();
		attackLabel.SetTextSafe(!canAttack ? string.Empty : numAttacks > 1 ? $"{shown}x{numAttacks}" : shown);
	}
}
