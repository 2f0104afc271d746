// Stand-in for the game engine (UnityEngine): plays the clip its controller gives a trigger (nothing is drawn)
// and, when the clip ends, sends the clip's animation events to the scripts on its object, as the engine does.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		private static readonly List<Animator> s_Playing = new List<Animator>();

		[SerializeField]
		private RuntimeAnimatorController m_Controller;
		private RuntimeAnimatorController.Clip m_Clip;
		private float m_Time;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; }
		}

		public void SetTrigger(string name)
		{
			if (m_Controller == null)
			{
				return;
			}
			foreach (RuntimeAnimatorController.Clip clip in m_Controller.clips)
			{
				if (clip.trigger == name)
				{
					m_Clip = clip;
					m_Time = 0f;
					if (!s_Playing.Contains(this))
					{
						s_Playing.Add(this);
					}
					return;
				}
			}
		}

		// The engine's animation step, after Update: a clip runs while its object is active and the animator enabled.
		internal static void Advance()
		{
			foreach (Animator animator in s_Playing.ToArray())
			{
				if (animator == null)
				{
					s_Playing.Remove(animator);
					continue;
				}
				if (!animator.isActiveAndEnabled)
				{
					continue;
				}
				animator.m_Time += Time.deltaTime;
				RuntimeAnimatorController.Clip clip = animator.m_Clip;
				if (animator.m_Time < clip.length)
				{
					continue;
				}
				s_Playing.Remove(animator);
				foreach (string method in clip.events ?? new string[0])
				{
					foreach (Component c in animator.gameObject.m_Components.ToArray())
					{
						if (c is MonoBehaviour && !c.m_Destroyed)
						{
							EngineRuntime.SendMessage(c, method);
						}
					}
				}
			}
		}

		internal static void Clear()
		{
			s_Playing.Clear();
		}
	}
}
