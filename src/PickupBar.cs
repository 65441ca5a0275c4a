/*
 * Holds the parts of one pickup progress bar; setting progress stores the value and writes it
 * straight into the bar sprite's fill amount.
 */
using UnityEngine;

public class PickupBar : MonoBehaviour 
{
    [SerializeField] private UISprite progressBar;

    private float _progress;
    public float progress
    {
        get { 
            return _progress; 
        }
        set
        {
            _progress = value;
            progressBar.fillAmount = _progress;
        }
    }

    public UISprite icon;
    public UILabel quantity;

    public TweenPosition tweenPosition;
    public TweenAlpha tweenAlpha;
}
