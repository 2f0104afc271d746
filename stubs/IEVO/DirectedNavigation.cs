// Stand-in for IEVO uGUI Directed Navigation (IEVO.uGUIDirectedNavigation): per-element arrow-key navigation; the game names only its namespace.
using UnityEngine;

namespace IEVO.uGUIDirectedNavigation
{
	public class DirectedNavigation : MonoBehaviour
	{
	}
}
