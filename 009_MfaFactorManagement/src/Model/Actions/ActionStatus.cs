/*
 * Three levels of action status: NotEnough, Enough and All.
 */
namespace MfaFactorManagement.Model.Actions
{
    public enum ActionStatus
    {
        NotEnough, Enough, All
    }
}
