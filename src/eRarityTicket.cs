/*
 * Rarity ticket kinds as bit flags that can be combined, and a serializable pairing of a rarity
 * with a ticket value.
 */
using System;
using UnityEngine;

[Flags]
[Serializable]
public enum RarityTicketType
{
    None = 0,
    Card = 1,
    Enhancer = 2,
    Relic = 4,
}

[Serializable]
public struct RarityTicket
{
    [SerializeField]
    public CollectableRarity rarityType;
    [SerializeField]
    public int ticketValue;
}
