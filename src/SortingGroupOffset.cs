using UnityEngine;
using UnityEngine.Rendering;

public class SortingGroupOffset : MonoBehaviour
{
    public SortingGroup SortingGroup;
    public SortingGroup RelatedSortingGroup;
    public int OffSet;

    // Start is called before the first frame update
    public void Start()
    {
        // Read once at Start. Later changes to the related group's order are not followed.
        SortingGroup.sortingOrder = RelatedSortingGroup.sortingOrder + OffSet;
    }
}
