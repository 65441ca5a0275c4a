using System.Collections.Generic;
using UnityEngine;

namespace MysteryBox
{
    /// <summary>
    /// Draws prizes from the boxes that remote config describes (HTR2GlobalConfig.GetMysteryBoxRewards).
    /// </summary>
    public class MysteryBoxManager : SingletonMonoBehaviour<MysteryBoxManager>
    {
        public BoxUIData GetBoxUIData(EMysteryBoxType lType, EMysteryBoxStyle lStyle)
        {
            BoxUIData lData = new BoxUIData();
            lData.spriteName = "MysteryBox_" + lType;
            return lData;
        }

        /// <summary>
        /// Picks a prize by its normalised weight and a quantity from its range, both ends included.
        /// Returns null when config has no such box.
        /// </summary>
        public PrizeInstance RandomPrize(EMysteryBoxType lType, EMysteryBoxStyle lStyle)
        {
            List<BoxData> lBoxes = HTR2GlobalConfig.Instance.GetMysteryBoxRewards();
            BoxData lBox = lBoxes.Find(lCandidate => lCandidate.type == lType);
            if (lBox == null || lBox.prizes.Count == 0)
            {
                Debug.LogError("[MysteryBox] No prizes configured for " + lType);
                return null;
            }

            float lRoll = Random.Range(0.0f, 1.0f);
            PrizeData lPrize = lBox.prizes[lBox.prizes.Count - 1];
            for (int i = 0; i < lBox.prizes.Count; i++)
            {
                lRoll -= lBox.prizes[i].probabilityWeight;
                if (lRoll < 0.0f)
                {
                    lPrize = lBox.prizes[i];
                    break;
                }
            }

            PrizeInstance lInstance = new PrizeInstance();
            lInstance.prize = lPrize;
            lInstance.quantity = Random.Range(lPrize.quantityMin, lPrize.quantityMax + 1);
            return lInstance;
        }
    }
}
