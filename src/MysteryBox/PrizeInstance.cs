namespace MysteryBox
{
    /// <summary>
    /// One prize drawn from a box: what it is and how many.
    /// </summary>
    public class PrizeInstance
    {
        public PrizeData prize;
        public int quantity;
    }
}
