using AiLab.NeedMachines.Souls;

namespace AiLab.NeedMachines.Needs {
    /// <summary>
    /// a value of a basicneedType
    /// </summary>
    public class BasicNeed : Need {
        /// <summary>
        /// Adds nothing of its own to Need.
        /// </summary>
        public BasicNeed(Soul soul, NeedTypes type) : base(soul,type) {

        }
    }
}
