using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// A running game: the scene, the engine's frames, and the player's actions.
/// Actions: `click NAME` (the active selectable object of that name), `press CONTROL [NAME]` (an
/// InputManager.Controls value, on the object of that name if given: `PointerEnter` points at it),
/// `look` (the open screens and what they show), `wait N` (N frames).
/// </summary>
public sealed class GameSession
{
	/// <summary>
	/// Frames run after each action, so that what it set going settles as the player would wait.
	/// </summary>
	public const int FramesPerAction = 120;

	/// <summary>
	/// Frames run at the start, so that the managers find each other and the main menu opens.
	/// </summary>
	public const int StartFrames = 300;

	private readonly TextWriter output;

	public AllGameManagers Managers { get; }

	public bool QuitRequested => EngineRuntime.QuitRequested;

	private GameSession(AllGameManagers managers, TextWriter output)
	{
		Managers = managers;
		this.output = output;
	}

	public static GameSession Start(string dataDirectory, TextWriter output)
	{
		GameSession session = new GameSession(MainScene.Build(dataDirectory), output);
		session.RunFrames(StartFrames);
		// The user's saves are read from disk off the frames; the player waits on the loading screen
		// until they are in, as a run started before would be overwritten by them.
		System.Diagnostics.Stopwatch loading = System.Diagnostics.Stopwatch.StartNew();
		while (session.Managers.GetSaveManager().UserState == SaveManagerUserState.UserLoading && loading.Elapsed.TotalSeconds < 10)
		{
			System.Threading.Thread.Sleep(1);
			session.RunFrames(1);
		}
		return session;
	}

	public void RunFrames(int count)
	{
		for (int i = 0; i < count && !EngineRuntime.QuitRequested; i++)
		{
			EngineRuntime.RunFrame();
		}
	}

	/// <summary>
	/// Takes the scene down, as quitting does, so that another game can start in this process.
	/// </summary>
	public void End()
	{
		EngineRuntime.Reset();
		DepInjector.Remove<IPlatformServices>(AppManager.PlatformServices);
	}

	public void Do(string line)
	{
		string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
		{
			return;
		}
		string argument = words.Length > 1 ? words[1].Trim() : string.Empty;
		switch (words[0])
		{
		case "click":
			Click(argument);
			break;
		case "press":
			Press(argument);
			break;
		case "look":
			Look();
			return;
		case "wait":
			RunFrames(int.TryParse(argument, out int frames) ? frames : 1);
			return;
		default:
			output.WriteLine($"? unknown action: {line} (click NAME, press CONTROL [NAME], look, wait N)");
			return;
		}
		RunFrames(FramesPerAction);
	}

	public bool Click(string name)
	{
		IGameUIComponent target = FindSelectable(name);
		if (target == null)
		{
			output.WriteLine($"? nothing to click named {name}");
			return false;
		}
		output.WriteLine($"> click {name}");
		return InputManager.Inst.TriggerInput(InputManager.Controls.Clicked, target);
	}

	public bool Press(string argument)
	{
		string[] words = argument.Split(' ', 2);
		if (!Enum.TryParse(words[0], true, out InputManager.Controls parsed))
		{
			output.WriteLine($"? no control named {words[0]}: {string.Join(", ", Enum.GetNames(typeof(InputManager.Controls)))}");
			return false;
		}
		IGameUIComponent target = words.Length > 1 ? FindSelectable(words[1]) : null;
		if (words.Length > 1 && target == null)
		{
			output.WriteLine($"? nothing named {words[1]}");
			return false;
		}
		output.WriteLine($"> press {argument}");
		return InputManager.Inst.TriggerInput(parsed, target);
	}

	/// <summary>
	/// The open screens, top last, each with its visible labels, the titles of the tooltips its parts
	/// give, and the names of what can be clicked on it.
	/// </summary>
	public void Look()
	{
		foreach (UIScreen screen in OpenScreens())
		{
			output.WriteLine($"[{screen.GetScreenName()}]");
			foreach (TMP_Text label in screen.GetComponentsInChildren<TMP_Text>())
			{
				if (!string.IsNullOrWhiteSpace(label.text))
				{
					output.WriteLine($"  {label.name}: {label.text}");
				}
			}
			foreach (ITooltipProvider provider in screen.GetComponentsInChildren<Component>().OfType<ITooltipProvider>().Where(p => p.TooltipsEnabled && p.Tooltips.Count > 0))
			{
				output.WriteLine($"  {((Component)provider).name} (tooltip): {string.Join(" / ", provider.Tooltips.Select(tooltip => tooltip.title))}");
			}
			string[] clickable = screen.GetComponentsInChildren<GameUISelectable>().Where(s => s.IsInteractable()).Select(s => s.name).ToArray();
			if (clickable.Length > 0)
			{
				output.WriteLine($"  clickable: {string.Join(", ", clickable)}");
			}
		}
		HandUI hand = Managers.GetHandUI();
		if (hand != null && hand.isActiveAndEnabled)
		{
			string[] cards = hand.GetComponentsInChildren<CardUI>().Select(c => c.name).ToArray();
			if (cards.Length > 0)
			{
				output.WriteLine($"[Hand] {string.Join(", ", cards)}");
			}
		}
	}

	public IEnumerable<UIScreen> OpenScreens()
	{
		return EngineRuntime.FindActive<UIScreen>().Where(s => s.IsScreenActive() && s.isActiveAndEnabled);
	}

	/// <summary>
	/// One on an open screen goes before one outside the screens (a card in hand, a unit), which
	/// the screen covers. A card in hand goes before a unit of its name, unless a card or an ability
	/// waits for a unit to aim at.
	/// </summary>
	private IGameUIComponent FindSelectable(string name)
	{
		bool aiming = Managers.GetHandUI()?.GetSelectionBehaviour()?.FocusedCardNeedsTarget() ?? false;
		List<GameUISelectable> found = EngineRuntime.FindActive<GameUISelectable>().Where(s => s.name == name && s.IsInteractable()).OrderBy(s => (s.GetComponent<CharacterUI>() != null) != aiming).ToList();
		return found.FirstOrDefault(s => s.GetComponentInParent<UIScreen>() != null) ?? found.FirstOrDefault();
	}
}
