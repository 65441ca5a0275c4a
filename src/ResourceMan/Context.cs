using System;
using System.Collections.Generic;

namespace ResourceMan
{
    /// <summary>
    /// Where an asset path is looked up: a theme's folder (Resources/Themes/theme), or the
    /// Resources root when theme is empty. assets is the theme's index, once loaded.
    /// </summary>
    [Serializable]
    public class Context
    {
        public string theme;

        [NonSerialized]
        public List<string> assets;

        public string folder
        {
            get
            {
                return string.IsNullOrEmpty(theme) ? "" : "Themes/" + theme + "/";
            }
        }
    }
}
