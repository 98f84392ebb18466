/*
 * Six objective kinds; EnterTrigger is zero and so is the default.
 */
namespace PSXGame.Quests
{
    public enum ObjectiveType
    {
        EnterTrigger,
        TriggerFired,
        GameFlag,
        Counter,
        TalkTo,
        PickupItem,
    }
}
