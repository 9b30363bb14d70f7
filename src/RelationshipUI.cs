/*
 * A list entry showing one relationship from a given character's point of view. It shows the other
 * character's portrait, name, relation points tinted by value, stage text and party background,
 * plus a custom portrait frame when that character has a user portrait. It also acts as a
 * controller-selectable element: selection toggles a TrueShadow highlight, and its tooltip shows
 * the relationship details.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using LeTai.TrueShadow;

public class RelationshipUI : TooltipHandler, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public TrueShadow TrueShadow;

    public RelationShip RelationShip;
    
    public PortraitUI Portrait;
    
    public PartyBackgroundUI PartyBackgroundUI;
    
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI RelationText;
    public TextMeshProUGUI RelationPointsText;

    public Mask Mask;
    public GameObject CustomPortraitFrame;
    public RectTransform PortraitRectTransformPart;
    public Vector2 StandardSize;
    public Vector2 CustomPortraitSize;
    

    private TextManager TextManager;
    
    /// <summary>
    /// Registers this component as the handler of its ControllerSelectable, so selection and press
    /// callbacks reach the methods below.
    /// </summary>
    public void Awake()
    {
        ControllerSelectable.Init(this);
    }
    
    /// <summary>
    /// viewFromCharacter decides which side of the pair is shown. TextManager is kept for the
    /// tooltip, which ShowTooltip builds later.
    /// </summary>
    public void SetRelationShip(RelationShip relationShip, Character viewFromCharacter, TextManager textManager)
    {
        var relatedCharacter = relationShip.GetRelatedCharacter(viewFromCharacter);
        
        TextManager = textManager;
        RelationShip = relationShip;
        
        Portrait.setCharacter(relatedCharacter);
        
        NameText.text = relationShip.GetRelatedCharacter(viewFromCharacter).GetName();
        
        var RelationPoints = relationShip.getRelationPoints();
        
        RelationPointsText.text = RelationPoints.ToString();
        RelationPointsText.color = UtilityClass.GetRelationshipColor(RelationPoints);
        
        //Red is shade No good
        Color brighterColor;
        // The color comparison is exact, so only the value GetRelationshipColor returns as RED is
        // swapped for the lighter red, and only when that hex string parses.
        if (RelationPointsText.color == UtilityClass.RED)
        {
            if (ColorUtility.TryParseHtmlString(UtilityClass.LIGHTRED_HEX_COLOR, out brighterColor))
                RelationPointsText.color = brighterColor;
        }
            
        
        if (ControllerSelectable.ControllerInputManager.IsRunningOnSteamDeck())
            RelationText.fontSizeMin = 9;
        else
            RelationText.fontSizeMin = 8;
            
        RelationText.text = relationShip.getRelationshipStageText(textManager);
        
        //party
        PartyBackgroundUI.SetCharacter(relationShip.GetRelatedCharacter(viewFromCharacter));
        PartyBackgroundUI.gameObject.SetActive(relationShip.GetRelatedCharacter(viewFromCharacter).Party != null);
        
        
        CustomPortraitFrame.SetActive(relatedCharacter.UserPortrait != null);
        Mask.showMaskGraphic = relatedCharacter.UserPortrait != null;
        // The size is reset to StandardSize before the custom check, so a repeat call for a
        // character without a user portrait drops an earlier custom size.
        PortraitRectTransformPart.sizeDelta = StandardSize;
        
        if (relatedCharacter.UserPortrait != null)
            PortraitRectTransformPart.sizeDelta = CustomPortraitSize;
    }

    public override void ShowTooltip()
    {
        ToolTip.ShowRelationshipTooltip(RelationShip, TextManager, this);
    }

    /// <summary>
    /// Points ToolTip.ControllerPosition at this entry first, so the shared tooltip is positioned
    /// for this entry when opened by controller.
    /// </summary>
    public void ShowTooltipController()
    {
        ToolTip.ControllerPosition = transform;
        ShowTooltip();
    }

    public bool HasTooltip()
    {
        return true;
    }

    public bool CanBeSelected()
    {
        return true;
    }

    public void UnSelect()
    {
        TrueShadow.enabled = false;
    }

    /// <summary>
    /// Selection state is shown only by enabling or disabling the TrueShadow component.
    /// </summary>
    public void OnSelect()
    {
        TrueShadow.enabled = true;
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        OnSelect();
    }

    /// <summary>
    /// Forwards to the parameterless OnPress, which does nothing, so pressing this entry has no
    /// effect.
    /// </summary>
    public void OnPress(ControllerSelectable controllerSelectable)
    {
        OnPress();
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        UnSelect();
    }

    /// <summary>
    /// Moves, face buttons and controller state changes have no effect on this entry.
    /// </summary>
    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnButtonWest()
    {
    }

    public void OnButtonNorth()
    {
    }
    
    public void OnControllerStateChanged(bool connected)
    {
    }

    public void OnPress()
    {
    }
}
