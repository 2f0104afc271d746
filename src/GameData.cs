/*
 * Base asset type that exposes a serialized archived flag and a string identifier, which starts as
 * a new GUID when the object is created.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Events;

public abstract class GameData : ScriptableObject, IDataID, IArchivable
{
    public bool IsArchived
    {
        get
        {
            return this.isArchived;
        }
    }

    public string GetID()
    {
        return this.id;
    }
    [SerializeField]
    private bool isArchived;
    [SerializeField]
    [ReadOnly]
    protected string id = Guid.NewGuid().ToString();
}
