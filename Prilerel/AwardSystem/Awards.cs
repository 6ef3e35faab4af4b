/*
 * Abstract base for awards: each subclass decides in CheckFulfilled whether the award is earned,
 * and GrantAward marks it as awarded.
 */
namespace Prilerel.AwardSystem{
    public abstract class Awards{

        public string AwardTitle { get; set; }
        public string AwardDescription { get; set; }
        public int AwardValue { get; set; }
        public bool Awarded { get; set; }

        public abstract bool CheckFulfilled();
        public virtual void GrantAward() {
            Awarded = true;
        }
    }
}
