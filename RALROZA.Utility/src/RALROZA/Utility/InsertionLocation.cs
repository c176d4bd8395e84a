/*
 * Holds a starting head, an ending head and a count. The single-argument constructor sets Count to
 * 1 and leaves EndingHead at 0.
 */
namespace RALROZA.Utility
{
    public class InsertionLocation
    {
        public int StartingHead { get; set; }
        public int EndingHead { get; set; }
        public int Count { get; set; }

        public InsertionLocation(int startingHead)
        {
            StartingHead = startingHead; Count = 1;
        }

        public InsertionLocation(int startingHead, int endingHead, int count)
        {
            StartingHead = startingHead;
            EndingHead = endingHead;
            Count = count;
        }
    }
}
