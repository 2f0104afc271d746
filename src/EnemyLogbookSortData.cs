/*
 * Lists the logbook's enemy entries in display order; each pairs a character with a framing
 * offset, a scale and its variant characters. GetAllVariantCharacterDatas flattens the variants of
 * all entries, keeping entry order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The enemies of the logbook in the order shown, each with how it is framed and its variants.
/// </summary>
[CreateAssetMenu(fileName = "EnemyLogbookSortData", menuName = "Hades/EnemyLogbookSortData", order = 2515)]
public sealed class EnemyLogbookSortData : GameData
{
	[Serializable]
	public sealed class LogbookEnemyEntry
	{
		[SerializeField]
		private CharacterData characterData;

		[SerializeField]
		private Vector2 offset;

		[SerializeField]
		private float scale = 1f;

		[SerializeField]
		private List<CharacterData> variantCharacterDatas = new List<CharacterData>();

		public CharacterData CharacterData => characterData;

		public Vector2 Offset => offset;

		public float Scale => scale;

		public List<CharacterData> VariantCharacterDatas => variantCharacterDatas;

		/// <summary>
		/// One or no variants counts as single; characterData itself is not counted.
		/// </summary>
		public bool HasMultipleVariants => variantCharacterDatas.Count > 1;
	}

	[SerializeField]
	private List<LogbookEnemyEntry> enemyCharacterDatas = new List<LogbookEnemyEntry>();

	public List<LogbookEnemyEntry> EnemyCharacterDatas => enemyCharacterDatas;

	public List<CharacterData> GetAllVariantCharacterDatas()
	{
		// A new list on each call; a variant listed under two entries appears twice.
		List<CharacterData> variants = new List<CharacterData>();
		foreach (LogbookEnemyEntry entry in enemyCharacterDatas)
		{
			variants.AddRange(entry.VariantCharacterDatas);
		}
		return variants;
	}
}
