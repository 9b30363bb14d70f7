/*
 * Drops a button's lingering focus by disabling and then enabling it.
 */
using UnityEngine;
using UnityEngine.UI;

public class RemoveFocusAfterClick : MonoBehaviour
{
    public Button Button;

    public void RemoveFocusButton()
    {
        Button.enabled = false;
        Button.enabled = true;
    }
}
