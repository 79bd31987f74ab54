/*
 * A four-state barrier cycle, stepped once per Update by the Runner's barrierButton. An inactive
 * barrier starts on a press. A started one finishes on release or once barrierTime seconds of
 * Network.time have passed. Finished lasts one Update and then turns to countdown, which returns
 * to inactive after countdownTime.
 */
using UnityEngine;

[System.Serializable]
public class Barrier : MonoBehaviour
{
    NetworkPlayer owner;
    public barrierStatus status = barrierStatus.inactive;
    public float barrierTime = 2.0f;
    public float countdownTime = 1.0f;
    double statusBeginTime;
    public virtual bool SetOwner(NetworkPlayer player, bool isBot)
    {
        owner = player;
        return true;
    }
    public virtual void Update()
    {
        int barrierButton = ((Runner)GetComponent(typeof(Runner))).barrierButton;
        if (((status == barrierStatus.inactive) && (barrierButton != 0)))
        {
            status = barrierStatus.started;
            statusBeginTime = Network.time;
        }
        else if (((status == barrierStatus.started) 
                    && ((barrierButton == 0) || (statusBeginTime <= (Network.time - barrierTime)))))
        {
            // For example, a barrier started at 10 and held throughout finishes at the first
            // Update with Network.time of at least 12.
            status = barrierStatus.finished;
        }
        else if ((status == barrierStatus.finished))
        {
            status = barrierStatus.countdown;
            statusBeginTime = Network.time;
        }
        // Only an inactive barrier starts, so a press during the countdown starts nothing.
        else if (((status == barrierStatus.countdown) && (statusBeginTime <= (Network.time - countdownTime))))
        {
            status = barrierStatus.inactive;
        }
    }
}
