using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds an item and its image; no behaviour of its own.
/// </summary>
public class BlacksmithCraftingUI : MonoBehaviour
{
    public BaseItem ItemToCraft;
    public Image ItemToCraftImage; 
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
