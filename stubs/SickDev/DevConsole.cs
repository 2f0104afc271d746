// Stand-in for SickDev DevConsole (SickDev.DevConsole): the in-game developer console; the game only holds a reference to it.
using UnityEngine;

namespace SickDev.DevConsole
{
	public class DevConsole : MonoBehaviour
	{
	}
}
