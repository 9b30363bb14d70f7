/*
 * Serialized references to a message text, an image and positive and negative audio clips; this
 * class defines no behaviour.
 */
using UnityEngine;
using TMPro;
using MyBox;
using UnityEngine.UI;

public class MentalBreakUI : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI MessageText;
    [SerializeField]
    Image MentalBreakImage;

    [SerializeField]
    private AudioClip PositiveAudio, NegativeAudio;
    TextManager TextManager; GlobalSoundManager SoundManager;
}
