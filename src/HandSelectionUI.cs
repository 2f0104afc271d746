/*
 * Holds the settings HandUI.ShowHandSelection reads to start a card choice, and the coroutine
 * ChooseHandSelectionCard starts with the pick.
 */
using UnityEngine;

public class HandSelectionUI : MonoBehaviour
{
	public class Params
	{
		public string descriptionKey;
		public string overrideActionKey;
		public System.Func<CardState, bool> filterCallback;
		public System.Func<CardState, CardManager, System.Collections.IEnumerator> cardChosenCallback;
		public float instantApplyDelay;
		public bool disableIneligibleCards;
		public CardUI.CardUIState selectionHandState;
	}
}
