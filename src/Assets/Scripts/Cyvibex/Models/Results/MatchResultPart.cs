/*
 * Result part recording one matched pair, with each side given as an id and a name; the
 * parameterless constructor leaves the ids at zero and the names null.
 */
namespace Cyvibex.Models.Results {
    public class MatchResultPart : TaskResultPart {
        public int part1Id;
        public int part2Id;
        public string part1Name;
        public string part2Name;

        public MatchResultPart() {}

        public MatchResultPart(int part1Id_, string part1Name_, int part2Id_, string part2Name_) {
            part1Id = part1Id_;
            part2Id = part2Id_;
            part1Name = part1Name_;
            part2Name = part2Name_;
        }
    }
}
