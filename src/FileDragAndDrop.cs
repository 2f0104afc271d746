/*
 * Holds a reference to a developer console that is set in the Unity inspector.
 */
using LansaLix.Loading;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.Scripting;

public sealed class FileDragAndDrop : MonoBehaviour
{
    [SerializeField]
    private SickDev.DevConsole.DevConsole devConsole;
}
