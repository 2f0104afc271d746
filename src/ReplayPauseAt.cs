public enum ReplayPauseAt
{
    None,               //no breakpoint
    PauseBeforeLast,    //break on previous entry
    PauseAtStart,       //break on first entry
    PauseBeforeIndex,   //break on replayEntryIndex
    PauseNumBeforeLast, //break after n replay commands
}
