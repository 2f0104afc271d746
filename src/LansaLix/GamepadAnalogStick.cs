/*
 * Identifies an analog stick; None is -1, so Left is 0 and Right is 1.
 */
namespace LansaLix
{
    public enum GamepadAnalogStick
    {
        None = -1,
        Left,
        Right,
    }
}
