/*
 * Pairs a need proposition with an integer difficulty and holds data only.
 */
using AiLab.NeedMachines.Needs;

namespace AiLab.EntityObjects.EntityModel {
    public class Advert {
        public NeedTuple Proposition;
        public int Difficulty;
    }
}
