// Stand-in for UIParticle (Coffee.UIExtensions): shows particle systems in the user interface; the game names only its namespace.
using UnityEngine;

namespace Coffee.UIExtensions
{
	public class UIParticle : MonoBehaviour
	{
	}
}
