/*
 * Destroys its own GameObject either once it has no children left or, when TimerBased is set,
 * after Timer seconds of scaled game time have counted down.
 */
using UnityEngine;

public class DestroyScript : MonoBehaviour
{
    public float Timer;
    public bool TimerBased;

    void Update()
    {
        if (TimerBased == false)
        {
            if (transform.childCount == 0)
            {
                ItsDone();
            }
        }
        else
        {
            if (Timer <= 0)
            {
                ItsDone();
                return;
            }
            Timer -= Time.deltaTime;
        }
    }

    public void ItsDone()
    {
        Destroy(gameObject);
    }
}
