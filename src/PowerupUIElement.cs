/*
 * Shows one powerup's remaining-time meter with in and out animations. Enabling the element moves
 * it to the last sibling, stops an out-animation that is playing, and plays the in clip.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerupUIElement : MonoBehaviour
{
    [SerializeField]
    private Animation anim;
    [SerializeField]
    private AnimationClip animIn;
    [SerializeField]
    private AnimationClip animOut;
    [SerializeField]
    private Image meter;
    public Pickup.PickupType pickupType;

    void OnEnable()
    {
        // Display element as top of the UI
        transform.SetAsLastSibling();
        // Reset element if it was transitioning out
        if (anim.isPlaying && anim.clip == animOut)
        {
            anim.Stop();
        }
        anim.Play(animIn.name);
    }

    public void SetMeter(float t)
    {
        meter.fillAmount = t;
        // If another clip is still playing when t reaches zero, the out clip is not started; a
        // later call with t at or below zero tries again.
        if (t <= 0 && !anim.isPlaying)
        {
            anim.Play(animOut.name);
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
