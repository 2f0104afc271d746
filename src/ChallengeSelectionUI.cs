using System.Collections.Generic;
using LansaLix;
using UnityEngine;

/// <summary>
/// The special challenges to pick from: one node per challenge, named after its id, clicked to
/// select it.
/// </summary>
public class ChallengeSelectionUI : MonoBehaviour
{
	[SerializeField]
	private Transform nodeRoot;

	private readonly List<ChallengeNode> nodes = new List<ChallengeNode>();

	/// <summary>
	/// The new node, then the one selected before.
	/// </summary>
	public readonly Signal<ChallengeNode, ChallengeNode> ChallengeSelectedSignal = new Signal<ChallengeNode, ChallengeNode>();

	/// <summary>
	/// A node chosen with the pad's confirm, which moves the focus to the details.
	/// </summary>
	public readonly Signal<ChallengeNode> NavInputChallengeSelectedSignal = new Signal<ChallengeNode>();

	public ChallengeNode CurrentChallenge { get; private set; }

	public void Initialize(SaveManager saveManager)
	{
		foreach (SpChallengeData challengeData in saveManager.GetBalanceData().GetSpChallenges())
		{
			GameObject nodeObject = new GameObject(challengeData.GetID());
			nodeObject.transform.SetParent(nodeRoot, false);
			nodeObject.AddComponent<GameUISelectableButton>();
			nodes.Add(nodeObject.AddComponent<ChallengeNode>());
		}
		string currentId = saveManager.GetMetagameSave().GetSpChallengeId();
		CurrentChallenge = nodes.Find(node => node.name == currentId) ?? (nodes.Count > 0 ? nodes[0] : null);
	}

	public IGameUIComponent GetDefaultGameUISelectable()
	{
		return CurrentChallenge != null ? CurrentChallenge.GetComponent<GameUISelectableButton>() : null;
	}

	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		foreach (ChallengeNode node in nodes)
		{
			if (node.GetComponent<GameUISelectableButton>().TryTrigger(mapping, triggeredUI, triggeredMappingID))
			{
				ChallengeNode previous = CurrentChallenge;
				CurrentChallenge = node;
				ChallengeSelectedSignal.Dispatch(node, previous);
				if (InputManager.Inst != null && InputManager.Inst.currentInputModeUsesNavigation)
				{
					NavInputChallengeSelectedSignal.Dispatch(node);
				}
				return true;
			}
		}
		return false;
	}
}
