/*
 * Declares two empty event types; GlobalEvents.GetEvent looks events up by these types.
 */
using EventSystem;

public class TopBarLoaded : EventBase
{

}

public class TopBarToggle : EventBase
{

}
