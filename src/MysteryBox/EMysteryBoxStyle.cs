/*
 * MysteryBoxManager accepts a style, but the sprite depends only on the box type.
 */
namespace MysteryBox
{
    public enum EMysteryBoxStyle
    {
        Default
    }
}
