/*
 * The sign gives the side, left below zero and right above, and a magnitude of 2 marks the Plus
 * variants.
 */
namespace ObviLin.Droid.Activities
{
    public enum SideActionType
    {
        LeftPlus = -2,
        Left = -1,
        None = 0,
        Right = 1,
        RightPlus = 2,
    }
}
