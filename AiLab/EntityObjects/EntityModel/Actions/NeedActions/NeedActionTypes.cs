/*
 * Names the four action kinds a need-driven entity can take.
 */
namespace AiLab.EntityObjects.EntityModel.Actions.NeedActions
{
    public enum NeedActionTypes
    {
        EAT,
        DRINK,
        SLEEP,
        WORK
    }
}
