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
        None,
        // Drawn by EnergyCrosshairs, which builds its own rings and text panels.
        NewSpike,

        // Names the weapon setups use for the textures above.
        Kmer = Diamond,
        Squared = Square,
        TShape = InnerRings,
        TShapeOld = OuterRings,
        TShapeOld2 = OuterRings2
    }
}
