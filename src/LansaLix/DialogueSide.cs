/*
 * Screen positions for dialogue speakers. None is 0 and the positions run from 1 to 16, with
 * explicit values that don't depend on declaration order.
 */
namespace LansaLix {
    public enum DialogueSide {
        None = 0,
        Left = 1,
        Right = 2,
        Center = 3,
        MidLeft = 4,
        MidRight = 5,
        OffLeft = 6,
        OffRight = 7,
        MidLeftFront = 8,
        MidRightFront = 9,
        CenterFront = 10,
        MidLeftUp = 11,
        MidRightUp = 12,
        CenterUp = 13,
        CenterUpHigher = 14,
        LeftMost = 15,
        RightMost = 16,
    };
}
