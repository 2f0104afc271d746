/*
 * Asset, made from the Unity create menu, that bundles a champion's cards, upgrade tree, icons and
 * portrait. AssertNotNull marks the required references.
 */
using LansaLix;
using UnityEngine;

[CreateAssetMenu(menuName = "Hades/ChampionData", order = 2103)]
public class ChampionData : ScriptableObject
{
	[AssertNotNull]
	public CardData championCardData;

	[AssertNotNull]
	public CardData starterCardData;

	[AssertNotNull]
	public CardUpgradeTreeData upgradeTree;

	[AssertNotNull]
	public Sprite championIcon;

	[AssertNotNull]
	public Sprite championLockedIcon;

	[AssertNotNull]
	public Sprite championPortrait;

	public string championSelectedCue;
}
