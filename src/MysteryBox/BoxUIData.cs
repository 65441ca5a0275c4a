/*
 * MysteryBoxManager fills spriteName with "MysteryBox_" plus the box type's name.
 */
namespace MysteryBox
{
    public class BoxUIData
    {
        public string spriteName;
    }
}
