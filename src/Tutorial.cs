/*
 * Tutorial asset holding a title and a list of pages, each marked for both input types, PC only or
 * controller only. GetPages filters the pages for the current input mode, and GetTutorialImage and
 * GetTutorialText index into that filtered list. Both rebuild the list on each call and return
 * null or an empty string when the page index is past its end.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using static GameText;

[CreateAssetMenu(fileName = "Tutorial", menuName = "Others/Tutorial")]
public class Tutorial : BaseScriptableObject
{
    public enum TutorialPageKinds
    {
        BOTH,
        PC_ONLY,
        CONTROLLER_ONLY,
    }

    public LocalizedString TitleKey;
    public GameTextStruct Title;
    [System.Serializable]
    public struct TutorialPageStruct
    {
        public Sprite TutorialImage;
        public Sprite ControllerTutorialImage;
        public LocalizedString TutorialTextKey;
        public GameTextStruct TutorialText;
        public LocalizedString ControllerTutorialText;
        public TutorialPageKinds TutorialPageKind;

    }
    [SerializeField]
    protected List<TutorialPageStruct> TutorialPages;

    public override BaseScriptableObject GetNewInstance()
    {
        return Object.Instantiate(this);
    }

    public Sprite GetTutorialImage(bool controllerSupport,int page)
    {
        Sprite sprite = null;
        List<TutorialPageStruct> usablePages = GetPages(controllerSupport);

        if (page < usablePages.Count)
        {
            // Controller mode prefers the controller image and falls back to the regular image
            // when none is set.
            if (controllerSupport && usablePages[page].ControllerTutorialImage != null)
            {
                sprite = usablePages[page].ControllerTutorialImage;
            }
            else
            {
                sprite = usablePages[page].TutorialImage;
            }
        }

        return sprite;
    }

    public List<TutorialPageStruct> GetPages(bool controllerSupport)
    {
        // With pages set as BOTH, PC_ONLY, CONTROLLER_ONLY, controller mode yields the first and
        // third and PC mode the first and second, so page 1 is a different page in each mode.
        return TutorialPages.Where(page => (page.TutorialPageKind == TutorialPageKinds.BOTH)
        || (page.TutorialPageKind == TutorialPageKinds.CONTROLLER_ONLY && controllerSupport)
        || (page.TutorialPageKind == TutorialPageKinds.PC_ONLY && (!controllerSupport))).ToList();
    }

    public string GetTutorialText(bool controllerSupport,int page)
    {
        string tutorialText = "";

        List<TutorialPageStruct> usablePages = GetPages(controllerSupport);

        if (page < usablePages.Count)
        {
            // Controller text is used only when it is set and not empty; otherwise the text is
            // built from TutorialTextKey together with TutorialText.
            if (controllerSupport && usablePages[page].ControllerTutorialText != null && !usablePages[page].ControllerTutorialText.IsEmpty)
            {
                tutorialText = usablePages[page].ControllerTutorialText.GetLocalizedString();
            }
            else
            {
                tutorialText = UtilityClass.GetLocalizedStringTextWithVariables(usablePages[page].TutorialTextKey,
                    usablePages[page].TutorialText);
            }
        }

        return tutorialText;
    }
}
