using UnityEngine;

public class CharacterUI : MonoBehaviour
{
	public enum Anim
	{
		Idle,
		Attack,
		Hit,
		Death,
	}
}
