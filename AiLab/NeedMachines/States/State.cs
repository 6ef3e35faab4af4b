/*
 * Empty base class for the static goal and action state classes.
 */
using AiLab.EntityObjects;


namespace AiLab.NeedMachines.States
{
    public class State
    {
       
    }
}
