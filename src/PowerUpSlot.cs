/*
 * Shows one active power-up icon with a radial countdown, then destroys its own object when time
 * runs out. The Duration setter must run before ShowIcon, because it sets both the total and the
 * remaining time that the coroutine counts down.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PowerUpSlot : MonoBehaviour
{
    public Image iconImage;
    public Image countdownImage;
    private float duration;
    private float timeRemaining;
    private bool running;
    public float Duration
    {
        set
        {
            duration = value; 
            timeRemaining = value;
        }
    }


    public IEnumerator ShowIcon()
    {
        running = true; 
        this.iconImage.gameObject.SetActive(true);

        

        // The loop stops at 0.1 seconds rather than zero; fill is remaining over total, so 2.5 of
        // 5 seconds gives 0.5.
        while (this.timeRemaining > 0.1f)
        {
            if (this.timeRemaining > 1f)
            {
                this.countdownImage.fillAmount = this.timeRemaining / this.duration;
                this.timeRemaining -= Time.deltaTime;
                yield return null;
            }
            // fade out the icon
            else
            {

                this.countdownImage.fillAmount = this.timeRemaining / this.duration;
                this.timeRemaining -= Time.deltaTime;
                // In the last second alpha equals the remaining seconds, so the icon fades from
                // opaque to about 0.1.
                this.iconImage.color = new Color(this.iconImage.color.r, this.iconImage.color.g, this.iconImage.color.b, this.timeRemaining / 1f);

                yield return null;
            }

        }
        this.countdownImage.fillAmount = 0;
        // Destroy is deferred to the end of the frame, so the next line still runs.
        Destroy(gameObject);
        running = false;
    }
    
}
