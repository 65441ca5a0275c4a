using FuzzNetClient.Store.Core;

/// <summary>
/// Character items are named after their character ("hugocharacter_...", "hugolinacharacter_...");
/// any other item suits both characters.
/// </summary>
public static class StoreItemExtensions
{
    public static eAvatar[] GetCharacters(this StoreItem lItem)
    {
        if (lItem.Name.StartsWith(CharacterManager.kCharacterNames[(int)eAvatar.Hugolina]))
        {
            return new eAvatar[] { eAvatar.Hugolina };
        }
        if (lItem.Name.StartsWith(CharacterManager.kCharacterNames[(int)eAvatar.Miderel]))
        {
            return new eAvatar[] { eAvatar.Miderel };
        }
        return new eAvatar[] { eAvatar.Miderel, eAvatar.Hugolina };
    }

    public static string GetThumbnailPath(this StoreItem lItem)
    {
        return "Thumbnails/" + lItem.Name;
    }
}
