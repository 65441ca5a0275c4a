using System.Collections.Generic;

namespace MysteryBox
{
    public class BoxData
    {
        public EMysteryBoxType type;
        public List<PrizeData> prizes;

        /// <summary>
        /// Scales the weights to sum to 1, e.g. 1, 3 become 0.25, 0.75. All-zero weights stay as they are.
        /// </summary>
        public void NormaliseProbabilityWeightings()
        {
            float lTotal = 0.0f;
            for (int i = 0; i < prizes.Count; i++)
            {
                lTotal += prizes[i].probabilityWeight;
            }
            if (lTotal > 0.0f)
            {
                for (int i = 0; i < prizes.Count; i++)
                {
                    prizes[i].probabilityWeight /= lTotal;
                }
            }
        }
    }
}
