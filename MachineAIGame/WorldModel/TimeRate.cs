/*
 * Named rates: DEFAULT is zero, INC_ values negative, DEC_ values positive.
 */
namespace MachineAIGame.WorldModel
{
    public enum TimeRate
    {
        DEFAULT = 0,
        INC_LOW = -100,
        INC_MED = -250,
        INC_HIGH = -500,
        DEC_LOW = 100,
        DEC_MED = 250,
        DEC_HIGH = 500
    }
}
