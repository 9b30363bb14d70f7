/*
 * Advances relationships between recruited characters over a span of days and reports stage
 * changes. ProcessRelationships splits characters into those staying in the hub and those
 * returning. For hub pairs it rolls random weighted interactions each day through
 * AddRandomRelationshipChange, and it gives every returning pair a quest success or failure
 * change. It then compares each touched relationship's computed stage with its stored one, and
 * differences go to ReportRelationshipChange, which raises a REPORT event. Init must run first;
 * HubManager is read but never assigned here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RelationshipManager : MonoBehaviour
{
    public EventManager EventManager;


    public HubManager HubManager;
    public Database GlobalDatabase;
    public HubsceneEventManager HubsceneEventManager;

    public List<RelationShipChange> RelationShipChanges;
    /// <summary>
    /// Template changes; every use clones them with Instantiate before attaching them to a
    /// relationship.
    /// </summary>
    public RelationShipChange AkwardDialogue;
    public RelationShipChange NiceDialogue;
    public RelationShipChange Argument;
    public RelationShipChange SpentTime;
    public RelationShipChange Date;
    public RelationShipChange QuestSuccess;
    public RelationShipChange QuestFailed;

    public RelationshipReport RelationshipReport;
    public RelationshipChangeReport RelationshipChangeReport;

    private RelationshipReport CurrentRelationshipsReport;

    /// <summary>
    /// Collects each change report raised by ReportRelationshipChange; nothing shown clears it.
    /// </summary>
    private List<RelationshipChangeReport> CurrentRelationshipChangeReports = new List<RelationshipChangeReport>();

    /// <summary>
    /// Five weights per relationship stage. AddRandomRelationshipChange picks the set matching the
    /// current stage, and the Aquaintance set covers any stage without its own case.
    /// </summary>
    public float AquaintanceAkwardDialogueWeigth;
    public float AquaintanceNiceDialogueWeigth;
    public float AquaintanceArgumentWeigth;
    public float AquaintanceSpentTimeWeigth;
    public float AquaintanceDateWeight;
    
    public float FriendAkwardDialogueWeigth;
    public float FriendNiceDialogueWeigth;
    public float FriendArgumentWeigth;
    public float FriendSpentTimeWeigth;
    public float FriendDateWeight;
    
    public float LoverAkwardDialogueWeigth;
    public float LoverNiceDialogueWeigth;
    public float LoverArgumentWeigth;
    public float LoverSpentTimeWeigth;
    public float LoverDateWeight;
    
    public float OathswornAkwardDialogueWeigth;
    public float OathswornNiceDialogueWeigth;
    public float OathswornArgumentWeigth;
    public float OathswornSpentTimeWeigth;
    public float OathswornDateWeight;
    
    public float NemesisAkwardDialogueWeigth;
    public float NemesisNiceDialogueWeigth;
    public float NemesisArgumentWeigth;
    public float NemesisSpentTimeWeigth;
    public float NemesisDateWeight;
    
    public float RivalAkwardDialogueWeigth;
    public float RivalNiceDialogueWeigth;
    public float RivalArgumentWeigth;
    public float RivalSpentTimeWeigth;
    public float RivalDateWeight;

    /// <summary>
    /// EventManager receives every attached change and every report event, and GlobalDatabase is
    /// passed to GetOrCreateRelationship.
    /// </summary>
    public void Init(EventManager eventManager, HubsceneEventManager hubsceneEventManager, Database globalDatabase)
    {
        GlobalDatabase = globalDatabase;
        this.EventManager = eventManager;
        this.HubsceneEventManager = hubsceneEventManager;
    }


    /// <summary>
    /// days sets how many rounds of hub interactions are rolled. With zero days only the
    /// returning-pair changes and the stage check run.
    /// </summary>
    public void ProcessRelationships(List<Character> returningCharacters, bool questSuccess, int days)
    {
       
        var globalVariableTable = GlobalVariableTable.GetInstance();
        List<Character> CharactersInHub = new List<Character>();

        // Hub characters are recruited ones that are neither on assignment nor in
        // returningCharacters, so no character is in both groups.
        foreach (var character in HubManager.Database.GetRecruitedCharacters())
        {
            if (character.GetCurrentCharacterState() != Character.CharacterStates.ON_ASSIGNMENT)
                if (!returningCharacters.Contains(character))
                    CharactersInHub.Add(character);
        }

        List<RelationShip> RelationShipsToCheck = new List<RelationShip>();

        // Interactions need at least two hub characters. In that case the existing relationships
        // of all recruited characters are also queued for the stage check, not only hub pairs,
        // except those involving a dead character.
        if (CharactersInHub.Count > 1)
        {
            foreach (var character in HubManager.Database.GetRecruitedCharacters())
            {
                foreach (var rel in character.GetRelationships())
                {
                    if (!RelationShipsToCheck.Contains(rel))
                        if(!rel.HasDeadCharacter())
                            RelationShipsToCheck.Add(rel);
                }
            }

            for (int i = 0; i < days; i++)
            {
                // Each day the pairs come from a fresh snapshot of the hub list, and j < k visits
                // each unordered pair once: 4 characters give 6 chance rolls per day.
                List<Character> characterCopy = new List<Character>();
                characterCopy.AddRange(CharactersInHub);
                for (int j = 0; j < characterCopy.Count; j++)
                {
                    for (int k = j + 1; k < characterCopy.Count; k++)
                    {
                        // Pairs sharing a non-null Party use the same-party chance; two characters
                        // with no party count as unrelated.
                        int ChanceForXPChange = globalVariableTable.RelationshipChangeChangeUnrelated;
                        if (characterCopy[j].Party == characterCopy[k].Party && characterCopy[j].Party != null)
                            ChanceForXPChange =  globalVariableTable.RelationshipChangeChangeSameParty;

                        if (UtilityClass.RandomChance(ChanceForXPChange))
                        {
                            // A relationship is fetched or created only when the roll passes, and
                            // it is queued so a newly created pair also gets a stage check.
                            RelationShip characterRelationChanged = UtilityClass.GetOrCreateRelationship(characterCopy[j], characterCopy[k], GlobalDatabase);
                            AddRandomRelationshipChange(characterRelationChanged);
                            
                            if (RelationShipsToCheck.Contains(characterRelationChanged) == false)
                                RelationShipsToCheck.Add(characterRelationChanged);
                        }
                    }
                }

                // Romance is checked for every ordered pair, so each character evaluates each
                // other one: 4 characters make 12 calls per day.
                foreach (var char1 in CharactersInHub)
                {
                    foreach (var char2 in CharactersInHub)
                    {
                        if (char1 != char2)
                            char1.CheckRomance(char2);
                    }
                }
            }
        }
        
        // Returning characters are paired only with each other, once per call rather than per day.
        // Every pair gets a clone of QuestSuccess or QuestFailed with no chance roll.
        if (returningCharacters.Count > 1)
        {
            for (int j = 0; j < returningCharacters.Count; j++)
            {
                for (int k = j + 1; k < returningCharacters.Count; k++)
                {
                    RelationShip characterRelationChanged = UtilityClass.GetOrCreateRelationship(returningCharacters[j], returningCharacters[k], GlobalDatabase);
                    if (RelationShipsToCheck.Contains(characterRelationChanged) == false)
                        RelationShipsToCheck.Add(characterRelationChanged);
                    
                    if (questSuccess)
                        characterRelationChanged.AddRelationshipChange(Instantiate(QuestSuccess), EventManager);
                    else
                        characterRelationChanged.AddRelationshipChange(Instantiate(QuestFailed), EventManager);

                }
            }
        }

        // Only queued relationships are compared this call; when CheckRelationStage returns a
        // stage other than RelationStage, a report is raised.
        foreach (var relationship in RelationShipsToCheck)
        {
            RelationShip.RelationStages newStage = relationship.CheckRelationStage();
            if (newStage != relationship.RelationStage)
            {
                ReportRelationshipChange(relationship, newStage);
            }
        }
    }

    /// <summary>
    /// Rolls one weighted interaction for the pair, attaches the cloned change to the relationship
    /// through EventManager and returns that clone.
    /// </summary>
    public RelationShipChange AddRandomRelationshipChange(RelationShip relationShip)
    {
        float niceDialogueWeigth, akwardDialogueWeigth, argumentWeigth, spentTimeWeigth, dateWeight;

        switch (relationShip.RelationStage)
        {
            case RelationShip.RelationStages.FRIEND:
                niceDialogueWeigth = FriendNiceDialogueWeigth;
                akwardDialogueWeigth = FriendAkwardDialogueWeigth;
                argumentWeigth = FriendArgumentWeigth;
                spentTimeWeigth = FriendSpentTimeWeigth;
                dateWeight = FriendDateWeight;
                break;
            case RelationShip.RelationStages.LOVER:
                niceDialogueWeigth = LoverNiceDialogueWeigth;
                akwardDialogueWeigth = LoverAkwardDialogueWeigth;
                argumentWeigth = LoverArgumentWeigth;
                spentTimeWeigth = LoverSpentTimeWeigth;
                dateWeight = LoverDateWeight;
                break;
            case RelationShip.RelationStages.OATHSWORN:
                niceDialogueWeigth = OathswornNiceDialogueWeigth;
                akwardDialogueWeigth = OathswornAkwardDialogueWeigth;
                argumentWeigth = OathswornArgumentWeigth;
                spentTimeWeigth = OathswornSpentTimeWeigth;
                dateWeight = OathswornDateWeight;
                break;
            case RelationShip.RelationStages.NEMESIS:
                niceDialogueWeigth = NemesisNiceDialogueWeigth;
                akwardDialogueWeigth = NemesisAkwardDialogueWeigth;
                argumentWeigth = NemesisArgumentWeigth;
                spentTimeWeigth = NemesisSpentTimeWeigth;
                dateWeight = NemesisDateWeight;
                break;
            case RelationShip.RelationStages.RIVAL:
                niceDialogueWeigth = RivalNiceDialogueWeigth;
                akwardDialogueWeigth = RivalAkwardDialogueWeigth;
                argumentWeigth = RivalArgumentWeigth;
                spentTimeWeigth = RivalSpentTimeWeigth;
                dateWeight = RivalDateWeight;
                break;
            default:
                niceDialogueWeigth = AquaintanceNiceDialogueWeigth;
                akwardDialogueWeigth = AquaintanceAkwardDialogueWeigth;
                argumentWeigth = AquaintanceArgumentWeigth;
                spentTimeWeigth = AquaintanceSpentTimeWeigth;
                dateWeight = AquaintanceDateWeight;
                break;
        }
        

        var RelatedCharacters = new Character[] {relationShip.RelatedCharacter1, relationShip.RelatedCharacter2};

        // Trait bonuses from both characters add up, so a trait held by both counts twice. The
        // traits are looked up by fixed id strings, and their potency comes from the POPULAR and
        // BORING simple effects.
        float extraPopular = 0;
        float extraUnpopular = 0;
        foreach (var relatedCharacter in RelatedCharacters) //traits
        {
            var popular = relatedCharacter.GetTrait("f3e2ae5c-a60c-443b-b12b-fc3be008ca29");
            var unpopular = relatedCharacter.GetTrait("f8e01a3f-2bab-4085-9672-3f396d3f30c5");
            if (popular != null)
                extraPopular += UtilityClass.GetSimpleTraitPotency(popular, TraitSimpleEffect.SimpleEffectTypes.POPULAR);
            if (unpopular != null)
                extraUnpopular += UtilityClass.GetSimpleTraitPotency(unpopular, TraitSimpleEffect.SimpleEffectTypes.BORING);
                
        }

        // The popular bonus raises the nice, spent-time and date weights; the unpopular bonus
        // raises the awkward and argument weights.
        niceDialogueWeigth += extraPopular;
        akwardDialogueWeigth += extraUnpopular;
        argumentWeigth += extraUnpopular;
        spentTimeWeigth += extraPopular;
        dateWeight += extraPopular;

        // Dates need mutual interest. Zeroing the weight after the trait bonus means no bonus can
        // bring a date back.
        if (!relationShip.Character1RomanticallyInterested || !relationShip.Character2RomanticallyInterested)
            dateWeight = 0;

        var compatibilityWeight = UtilityClass.GetTraitCompatibilityWeight(relationShip.RelatedCharacter1, relationShip.RelatedCharacter2);

        // Compatibility shifts weight from awkward and argument toward nice and spent time, and
        // leaves date alone. Example with Friend weights 4, 1, 1, 2, 1, a popular bonus of 1,
        // compatibility 0.5 and one side not interested: the weights become 5.5, 0.5, 0.5, 3.5, 0,
        // for a total of 10.
        niceDialogueWeigth += compatibilityWeight;
        akwardDialogueWeigth -= compatibilityWeight;
        argumentWeigth -= compatibilityWeight;
        spentTimeWeigth += compatibilityWeight;
        

        float totalWeigth = niceDialogueWeigth + akwardDialogueWeigth + argumentWeigth + spentTimeWeigth + dateWeight;
        float roll = UnityEngine.Random.Range(0f, totalWeigth);

        // The change list and weight list must stay in the same order, since GetRelationshipChange
        // pairs them by index.
        RelationShipChange randomChange = GetRelationshipChange(roll, new List<RelationShipChange>() {NiceDialogue, AkwardDialogue, Argument, SpentTime, Date}, new List<float>() { niceDialogueWeigth, akwardDialogueWeigth, argumentWeigth, spentTimeWeigth, dateWeight });
        
        relationShip.AddRelationshipChange(randomChange, EventManager);
        return randomChange;
    }

    /// <summary>
    /// Walks the cumulative sums and returns a clone of the entry whose interval, from the previous
    /// sum up to but not including its own sum, holds the roll. With weights 5.5, 0.5, 0.5, 3.5, 0,
    /// a roll of 6.2 falls between 6 and 6.5 and picks the third entry. A zero weight gives an
    /// empty interval that is never chosen.
    /// </summary>
    private RelationShipChange GetRelationshipChange(float roll, List<RelationShipChange> relationShipChanges, List<float> weights)
    {
        float lastWeight = 0;
        for (int i = 0; i < relationShipChanges.Count; i++)
        {
            float currentWeight = 0;
            
            for (int j = 0; j < i + 1; j++)
            {
                currentWeight += weights[j];
            }
            
            if (roll >= lastWeight && roll < currentWeight)
            {
                return Instantiate(relationShipChanges[i]);
            }

            lastWeight = currentWeight;
        }

        // A roll that lands in no interval, such as one equal to the full total (Random.Range with
        // floats can return its maximum), falls back to a clone of the first entry.
        return Instantiate(relationShipChanges[0]);
    }

    /// <summary>
    /// Both the report template and the relationship are cloned, so the report holds its own copy
    /// of the relationship object, and the second argument is stored as OldStage.
    /// ReportBoardUI.handleEvent listens for REPORT and adds the report to the board.
    /// </summary>
    public void ReportRelationshipChange(RelationShip relationShip, RelationShip.RelationStages oldStage)
    {
        var relationshipChangeReport = Instantiate(RelationshipChangeReport);
        
        relationshipChangeReport.RelationShip = Instantiate(relationShip);
        relationshipChangeReport.OldStage = oldStage;
        
        CurrentRelationshipChangeReports.Add(relationshipChangeReport);
        
        InfoObject report = new InfoObject(InfoObject.InfoTypes.REPORT, relationshipChangeReport);
        EventManager.triggerEvent(Event.EventTypes.REPORT, new List<InfoObject>() {report});
    }
}
