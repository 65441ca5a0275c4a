/*
 * Reads a theme's text asset, loaded through ResMan's theme context, line by line. Keyword lines
 * set the intro model, position, rotation or duration, or add a sub-theme. Every other line
 * becomes a track section. Sections can then be found by type or name, or picked at random among
 * the Normal ones that pass a criteria.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ResourceMan;

/// <summary>
/// A theme as read from Resources/Themes/Name/Theme.txt: intro model placement, sub-themes and the
/// track sections with their lane items.
/// </summary>
[Serializable]
public class EndlessTheme
{
    public enum SectionType
    {
        Normal,
        Start,
        Transition,
        Outro
    }

    public class Section
    {
        public string name;
        public string model;
        public SectionType type;
        public float length;
        public float speed;
        public List<EndlessTrackNode.LaneItem> items = new List<EndlessTrackNode.LaneItem>();
    }

    public EndlessSubTheme[] subThemes;
    public string introModel;
    public Vector3 introPos;
    public Vector3 introRot;
    public float duration;
    public List<Section> sections = new List<Section>();

    public static EndlessTheme Load(string lName)
    {
        EndlessTheme lTheme = new EndlessTheme();
        List<EndlessSubTheme> lSubThemes = new List<EndlessSubTheme>();
        Context lContext = ResMan.Instance.GetThemeContext(lName);
        TextAsset lText = ResMan.Instance.LoadObjectWithContext<TextAsset>(lContext, "Theme");
        foreach (string lLine in lText.text.Split('\n'))
        {
            // Trim removes trailing carriage returns and spaces. Lines with fewer than two words,
            // or starting with #, are skipped.
            string[] lWords = lLine.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (lWords.Length < 2 || lWords[0].StartsWith("#"))
                continue;

            switch (lWords[0])
            {
            case "introModel": lTheme.introModel = lWords[1]; break;
            case "introPos": lTheme.introPos = ParseVector(lWords, 1); break;
            case "introRot": lTheme.introRot = ParseVector(lWords, 1); break;
            case "duration": lTheme.duration = ParseFloat(lWords[1]); break;
            case "subTheme":
                EndlessSubTheme lSubTheme = new EndlessSubTheme();
                lSubTheme.name = lWords[1];
                // The texture path is relative to Resources: subTheme Snow in theme Town gives
                // Themes/Town/Snow.
                lSubTheme.texturePath = "Themes/" + lName + "/" + lWords[1];
                lSubThemes.Add(lSubTheme);
                break;
            default:
                // Any first word that is not a keyword is taken as a section type. A section line
                // needs at least five words, or ParseSection indexes past the array.
                lTheme.sections.Add(ParseSection(lWords));
                break;
            }
        }
        lTheme.subThemes = lSubThemes.ToArray();
        return lTheme;
    }

    /// <summary>
    /// Line form: type name model length speed, then lane items as kind lane z.
    /// </summary>
    static Section ParseSection(string[] lWords)
    {
        Section lSection = new Section();
        // Matching ignores case, so normal and Normal both give Normal. A word that is not a
        // SectionType name makes Enum.Parse throw.
        lSection.type = (SectionType)Enum.Parse(typeof(SectionType), lWords[0], true);
        lSection.name = lWords[1];
        lSection.model = lWords[2];
        lSection.length = ParseFloat(lWords[3]);
        lSection.speed = ParseFloat(lWords[4]);
        // Items come in groups of three after the fifth word, and a short trailing group is
        // dropped. Example: 9 words give one item from words 5 to 7, and word 8 is ignored.
        for (int i = 5; i + 2 < lWords.Length; i += 3)
        {
            EndlessTrackNode.LaneItem lItem = new EndlessTrackNode.LaneItem();
            lItem.kind = lWords[i];
            lItem.lane = int.Parse(lWords[i + 1]);
            lItem.z = ParseFloat(lWords[i + 2]);
            lSection.items.Add(lItem);
        }
        return lSection;
    }

    static float ParseFloat(string lText)
    {
        // Invariant culture makes "1.5" parse the same whatever the device locale is.
        return float.Parse(lText, System.Globalization.CultureInfo.InvariantCulture);
    }

    static Vector3 ParseVector(string[] lWords, int lStart)
    {
        return new Vector3(ParseFloat(lWords[lStart]), ParseFloat(lWords[lStart + 1]), ParseFloat(lWords[lStart + 2]));
    }

    public Section FindSection(SectionType lType)
    {
        // Returns the first match, or null when no section has that type.
        return sections.Find(s => s.type == lType);
    }

    public Section FindSection(string lName)
    {
        return sections.Find(s => s.name == lName);
    }

    public Section PickSection(EndlessTrackCriteriaData lCriteria)
    {
        List<Section> lCandidates = sections.FindAll(s => s.type == SectionType.Normal && (lCriteria == null || lCriteria.Accepts(s)));
        // With no Normal section passing the criteria, Random.Range(0, 0) gives 0 and indexing the
        // empty list throws.
        return lCandidates[UnityEngine.Random.Range(0, lCandidates.Count)];
    }
}
