// Stand-in for Text Animator (Febucci.UI): reveals the text of the label beside it one character at a time.
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace Febucci.UI
{
	[RequireComponent(typeof(TextMeshProUGUI))]
	public class TypewriterByCharacter : MonoBehaviour
	{
		[SerializeField] private float waitForNormalChars = 0.03f;

		/// <summary>
		/// Raised when the whole text is shown, typed out or skipped to.
		/// </summary>
		public UnityEvent onTextShowed = new UnityEvent();

		private float speed = 1f;
		private float shown;
		private bool showing;

		private TMP_Text Label
		{
			get { return GetComponent<TMP_Text>(); }
		}

		/// <summary>
		/// Puts the text in the label, hidden until StartShowingText types it out.
		/// </summary>
		public void ShowText(string text)
		{
			showing = false;
			shown = 0f;
			Label.text = text;
			Label.maxVisibleCharacters = 0;
		}

		public void StartShowingText()
		{
			showing = true;
		}

		public void StopShowingText()
		{
			showing = false;
		}

		public void SkipTypewriter()
		{
			if (showing)
			{
				Finish();
			}
		}

		/// <summary>
		/// Multiplies the typing speed (1 is normal).
		/// </summary>
		public void SetTypewriterSpeed(float value)
		{
			speed = value;
		}

		private void Update()
		{
			if (!showing)
			{
				return;
			}
			shown += Time.deltaTime * speed / waitForNormalChars;
			if (shown >= Label.text.Length)
			{
				Finish();
				return;
			}
			Label.maxVisibleCharacters = (int)shown;
		}

		private void Finish()
		{
			showing = false;
			Label.maxVisibleCharacters = Label.text.Length;
			onTextShowed.Invoke();
		}
	}
}
