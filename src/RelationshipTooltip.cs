/*
 * Builds a tooltip listing every change in a relationship. It reuses existing line objects,
 * instantiates more from the prefab when needed, and hides the leftovers. Lines are stacked from
 * the top by their text heights, and the group is sized to a width of 180 and their total height.
 * The outer tooltip is then laid out by stacking its active children.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RelationshipTooltip : MonoBehaviour
{
    public RectTransform RectTransform;
    public List<RectTransform> Children;
    public List<RelationshipChangeLineTooltip> RelationshipChangeLines;
    public RectTransform RelationshipChangesGroup;
    public GameObject RelationshipChangeLinePrefab;

    public void SetRelationship(RelationShip relationShip, TextManager textManager)
    {
        int i = 0;
        float lastHeight = 0;
        foreach (RelationShipChange item in relationShip.GetRelationShipChanges())
        {
            if (i < RelationshipChangeLines.Count)
            {
                // This call sets the line's height, and the positioning below reads that height,
                // so it must come first.
                RelationshipChangeLines[i].SetRelationShipChange(item, textManager);

                RelationshipChangeLines[i].gameObject.SetActive(true);
            }
            else
            {
                RelationshipChangeLineTooltip  relationshipChangeLineTooltip = Instantiate(RelationshipChangeLinePrefab, RelationshipChangesGroup.transform).GetComponent<RelationshipChangeLineTooltip>();
                relationshipChangeLineTooltip.SetRelationShipChange(item, textManager);
                // New lines join the list at index i, so the shared positioning code below can
                // index them the same way.
                RelationshipChangeLines.Add(relationshipChangeLineTooltip);
            }

            RelationshipChangeLines[i].Text.rectTransform.anchoredPosition = new Vector2(0, -lastHeight);
            lastHeight += RelationshipChangeLines[i].Text.rectTransform.sizeDelta.y;

            i++;
        }

        RelationshipChangesGroup.sizeDelta = new Vector2(180, lastHeight);

        // Unused lines are hidden rather than destroyed, so later calls can reuse them.
        for (int a = i; a < RelationshipChangeLines.Count; a++)
        {
            RelationshipChangeLines[a].gameObject.SetActive(false);
        }


        // Starts with 2 of top padding. Children 20 and 30 high are placed at -2 and -22, height
        // reaches 52, and the tooltip becomes 184 by 54.
        float height = 2;
        foreach (RectTransform item in Children)
        {
            if (item.gameObject.activeSelf)
            {
                item.anchoredPosition = new Vector2(0, -height);
                height += item.sizeDelta.y;
            }
        }


        RectTransform.sizeDelta = new Vector2(184, height + 2);
    }
}
