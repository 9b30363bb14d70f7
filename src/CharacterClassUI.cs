/*
 * Shows one character class slot: its image, a curved name label, an optional edit button and a
 * shade overlay used for highlighting. SetClass fills the slot, SetClosed shows the SpotClosed
 * sprite, and Unlock clears the sprite. Update then hides the image by setting alpha to 0 whenever
 * no sprite is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterClassUI : MonoBehaviour
{
    public CharacterClass CharacterClass;

    public Image ClassImage;

    public Sprite SpotClosed;

    public CurvedText Name;

    public GameObject Shade;

    public GameObject EditButton;

    /// <summary>
    /// EditButton is optional and is null-checked here and in SetClosed.
    /// </summary>
    public void SetClass(CharacterClass characterClass, TextManager textManager)
    {
        CharacterClass = characterClass;
        ClassImage.sprite = characterClass.ClassImage;
        if (EditButton != null)
        {
            EditButton.SetActive(true);
        }

        Name.text = characterClass.GetClassName(textManager);
    }

    /// <summary>
    /// Only the sprite and edit button change; CharacterClass and the name text keep their previous
    /// values.
    /// </summary>
    public void SetClosed()
    {
        ClassImage.sprite = SpotClosed;
        if (EditButton != null)
        {
            EditButton.SetActive(false);
        }
    }

    /// <summary>
    /// Checked every frame, so any path that clears the sprite, such as Unlock, makes the image
    /// invisible without extra calls.
    /// </summary>
    void Update()
    {
        if (ClassImage.sprite == null)
        {
            ClassImage.color = new Color(ClassImage.color.r, ClassImage.color.g,
                ClassImage.color.b, 0);
        }
        else
        {
            ClassImage.color = new Color(ClassImage.color.r, ClassImage.color.g,
                ClassImage.color.b, 1);
        }
    }

    /// <summary>
    /// Highlighting means hiding Shade; UnHighLight shows it again.
    /// </summary>
    public void HighLight()
    {
        Shade.SetActive(false);
    }

    public void UnHighLight()
    {
        Shade.SetActive(true);
    }
    public void Unlock()
    {
        ClassImage.sprite = null;
    }
}
