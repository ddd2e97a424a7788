/*
 * Defines result codes, where the last two names reuse existing values.
 */
namespace SmartCardTasks
{
    public enum Status
    {
        OK,
        OK_NEEED_REBOOT,
        FAIL,
        ALLREADY_CREATED,
        NOT_CREATED,
        /// <summary>
        /// Has the same value as OK, so the two compare equal.
        /// </summary>
        CREATED = OK,
        NEED_REBOOT = OK_NEEED_REBOOT
    }
}
