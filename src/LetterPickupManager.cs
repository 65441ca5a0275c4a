/*
 * Today's word is picked by counting whole local days from a fixed start and taking that count
 * modulo the number of words. The letter count for that day is read from the settings
 * "DailyWordDay" and "DailyWordProgress". CollectLetter re-runs RefreshDailyWordData first, so a
 * run that crosses local midnight counts toward the new day's word.
 */
using UnityEngine;
using System;

/// <summary>
/// The daily word: one word a day from Resources/DailyWords.txt, spelt out by collecting its
/// letters during runs. Progress is kept in the settings for the day it belongs to.
/// </summary>
public class LetterPickupManager : SingletonMonoBehaviour<LetterPickupManager>
{
    public string m_WordListPath = "DailyWords";

    public string CurrentWord { get; private set; }
    public int Progress { get; private set; }

    public bool TodayComplete
    {
        get
        {
            return !string.IsNullOrEmpty(CurrentWord) && Progress >= CurrentWord.Length;
        }
    }

    void Start()
    {
        RefreshDailyWordData();
    }

    public void RefreshDailyWordData()
    {
        TextAsset lList = Resources.Load(m_WordListPath) as TextAsset;
        // Splitting on both '\n' and '\r' with RemoveEmptyEntries drops blank lines and CRLF
        // leftovers, so only lines with text count toward the modulo. A missing asset gives no
        // words and a null CurrentWord.
        string[] lWords = lList == null ? new string[0] : lList.text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        int lDay = (int)(DateTime.Now.Date - new DateTime(2000, 1, 1)).TotalDays;
        // With 10 words and a day count of 8005, 8005 % 10 = 5 selects the sixth word.
        CurrentWord = lWords.Length == 0 ? null : lWords[lDay % lWords.Length].Trim().ToUpperInvariant();

        int lSavedDay;
        int lProgress = 0;
        // Saved progress is kept only if a day is saved, it equals today and progress can be read.
        // Any other case starts the day again at zero and stores that.
        if (!User.Instance.GetSetting("DailyWordDay", out lSavedDay) || lSavedDay != lDay || !User.Instance.GetSetting("DailyWordProgress", out lProgress))
        {
            lProgress = 0;
            User.Instance.SetSetting("DailyWordDay", lDay);
            User.Instance.SetSetting("DailyWordProgress", 0);
        }
        Progress = lProgress;
    }

    public void CollectLetter()
    {
        RefreshDailyWordData();
        if (string.IsNullOrEmpty(CurrentWord) || TodayComplete)
            return;

        ++Progress;
        User.Instance.SetSetting("DailyWordProgress", Progress);
        // Substring(0, Progress) stays in range because the guard stops Progress at the word's
        // length.
        Debug.Log("[LetterPickupManager] " + CurrentWord.Substring(0, Progress) + " of " + CurrentWord);
    }

    public string GetDailyChallengeTimeRemain()
    {
        // This is the time to the next local midnight. It is under 24 hours, so it prints as, say,
        // 05:03:09.
        TimeSpan lRemain = DateTime.Now.Date.AddDays(1) - DateTime.Now;
        return string.Format("{0:00}:{1:00}:{2:00}", (int)lRemain.TotalHours, lRemain.Minutes, lRemain.Seconds);
    }
}
