using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Both Unity lifecycle methods are empty, so this component has no behaviour of its own.
/// </summary>
public class AdventurerOverviewHint : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
