/*
 * The quantity range includes both ends. localisedName doubles as a setting id and a localisation
 * key.
 */
namespace MysteryBox
{
    public class PrizeData
    {
        public string localisedName;
        public int quantityMin;
        public int quantityMax;
        public float probabilityWeight;
    }
}
