// Stand-in for DOTween (DG.Tweening): the hidden object whose frames step every tween.
using UnityEngine;

namespace DG.Tweening
{
	internal sealed class DOTweenComponent : MonoBehaviour
	{
		private void Update()
		{
			DOTween.Update();
		}
	}
}
