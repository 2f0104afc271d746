/*
 * Shows the owning character's maximum attack or maximum health while this stat element is
 * hovered, depending on which stat the serialized field selects.
 */
using LansaLix;
using UnityEngine;

public class CharacterStatUISelectable : GameUISelectable
{
  private enum Stat
  {
    Attack,
    Health,
  }

  [SerializeField]
  private Stat stat;

  private CharacterState characterState;

  private bool hovered;

  public void SetHovered(bool setHovered)
  {
    // Repeated calls with the same value do nothing, so the UI is told only about changes; the
    // parent CharacterState is looked up on first use and reused once found.
    if (setHovered != hovered)
    {
      hovered = setHovered;
      characterState = characterState ?? GetComponentInParent<CharacterState>();
      // Dead characters and the pyre heart get no display change, but hovered is still updated so
      // later calls compare against the latest value.
      if (!(characterState == null) && characterState.IsAlive && !characterState.IsPyreHeart())
      {
        switch (stat)
        {
          case Stat.Attack:
            characterState.GetCharacterUI().SetShowMaxAttack(characterState, hovered);
            break;
          case Stat.Health:
            characterState.GetCharacterUI().GetHealthBarUI().SetShowMaxHp(hovered);
            break;
        }
      }
    }
  }
}
