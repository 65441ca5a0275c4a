/*
 * Shows a word with its first lProgress letters in capitals and the rest as underscores. This
 * happens at once, or after a delay through a coroutine when the object is active in the
 * hierarchy, and then the optional callback runs.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Shows the daily word: collected letters in capitals, the rest as blanks ("HU___").
/// </summary>
public class DailyWordDisplay : MonoBehaviour
{
    [SerializeField]
    UILabel m_WordLabel = null;

    public void SetWord(string lWord, int lProgress, float lDelay = 0f, Action lOnComplete = null)
    {
        // Cancels any pending delayed update, so an older call cannot overwrite this one later.
        StopAllCoroutines();
        if (lDelay > 0f && gameObject.activeInHierarchy)
        {
            StartCoroutine(_SetWordDelayed(lWord, lProgress, lDelay, lOnComplete));
            return;
        }
        _Show(lWord, lProgress);
        if (lOnComplete != null)
        {
            lOnComplete();
        }
    }

    IEnumerator _SetWordDelayed(string lWord, int lProgress, float lDelay, Action lOnComplete)
    {
        yield return new WaitForSeconds(lDelay);
        _Show(lWord, lProgress);
        if (lOnComplete != null)
        {
            lOnComplete();
        }
    }

    void _Show(string lWord, int lProgress)
    {
        if (string.IsNullOrEmpty(lWord))
        {
            m_WordLabel.text = string.Empty;
            return;
        }
        // Clamping keeps Substring in range: "hugo" with progress 6 shows "HUGO", and with -1
        // shows "____".
        lProgress = Mathf.Clamp(lProgress, 0, lWord.Length);
        m_WordLabel.text = lWord.Substring(0, lProgress).ToUpper() + new string('_', lWord.Length - lProgress);
    }
}
