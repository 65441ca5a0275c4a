using System;

namespace ResourceMan
{
    /// <summary>
    /// Marks a string field as an asset path in the given theme (null: any) with the given file
    /// extension.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ResManAssetAttribute : Attribute
    {
        public ResManAssetAttribute(string lTheme, string lExtension)
        {
        }
    }
}
