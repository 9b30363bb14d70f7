/*
 * On startup, switches to the first entry of UtilityClass.SupportedResolutions, windowed, when the
 * current screen size matches none of them.
 */
using UnityEngine;
using System.Linq;

public class ResolutionChecker : MonoBehaviour
{
    void Awake()
    {
 

        // FirstOrDefault yields a default resolution with height 0 when nothing matches, which
        // marks the miss.
        if ((from res in UtilityClass.SupportedResolutions where res.height == Screen.height && res.width == Screen.width select res).FirstOrDefault().height == 0)
        {
            Screen.SetResolution(UtilityClass.SupportedResolutions[0].width, UtilityClass.SupportedResolutions[0].height, false);
        }
        
    }
}
