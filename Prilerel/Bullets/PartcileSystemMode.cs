namespace Prilerel.Bullets
{
    /// <summary>
    /// Puff counts for ParticleSystemTask.Construct_HitPuff: a terrain impact throws the most
    /// dust, a hit on an avatar a few sparks and a smaller spurt of blood.
    /// </summary>
    public static class PartcileSystemMode
    {
        public const int ImpactPuff = 6;
        public const int FleshHit = 4;
        public const int FleshHitBlood = 3;
    }
}
