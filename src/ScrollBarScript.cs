/*
 * Copies the handle size of another scrollbar onto this object's Scrollbar every frame and
 * forwards its scrolling back through Scroll.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollBarScript : MonoBehaviour
{
    public Scrollbar OriginalScrollBar, DummyScrollBar;
    void Start()
    {
        DummyScrollBar = gameObject.GetComponent<Scrollbar>();
    }

    // Update is called once per frame
    void Update()
    {
        DummyScrollBar.size = OriginalScrollBar.size;
        if (OriginalScrollBar.size == 1)
        {
            // A size of 1 means the content fits, so the mirror is hidden by scale. The object
            // stays active, so Update keeps running and can show it again.
            DummyScrollBar.gameObject.transform.localScale = Vector3.zero;
        }
        else
        {
            DummyScrollBar.gameObject.transform.localScale = Vector3.one;
        }
    }

    public void Scroll(float value)
    {
        OriginalScrollBar.value = value;
    }
}
