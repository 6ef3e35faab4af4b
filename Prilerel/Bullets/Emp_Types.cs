namespace Prilerel.Bullets
{
    /// <summary>
    /// Ring counts for ParticleSystemTask.Construct_EMPHit: the bright core uses all three EMP
    /// rings, each colour flash around it one ring (as Bullet.ExplodeParticles draws an EMP).
    /// </summary>
    public static class Emp_Types
    {
        public const int Emp_Core = 3;
        public const int Emp_Color = 1;
    }
}
