namespace Prilerel
{
    public enum CrossHairType
    {
        Round,
        Round2,
        Triangle,
        Square,
        Diamond,
        PICK,
        InnerRings,
        OuterRings,
        OuterRings2,
        None
    }
}
