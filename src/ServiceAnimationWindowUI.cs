/*
 * Tells its LocationServices when the animation ends, then hides its own window.
 */
using UnityEngine;

public class ServiceAnimationWindowUI : MonoBehaviour
{
    public LocationServices LocationService;
    
    public void OnAnimationDone()
    {
        LocationService.HandleServiceAnimationDone();
        gameObject.SetActive(false);
    }
}
