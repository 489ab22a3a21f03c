/*
 * Result part pairing a crossword word with its id.
 */
namespace Cyvibex.Models.Results {
    public class CrosswordWordResultPart : TaskResultPart {
        public int id;
        public string word;

        public CrosswordWordResultPart() {}
    }
}
