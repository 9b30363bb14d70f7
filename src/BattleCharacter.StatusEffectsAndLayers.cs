/*
 * Tracks a battle character's status effects, drawing order, tint, sounds and reactions to battle
 * events. The lookup helpers filter the StatusEffects list by effect type and then by subtype.
 * RemoveStatusEffect undoes each effect's side effects, handles stacks of simple effects, calls
 * OnRemove, shows a popup and then calls InvalidCaches. handleEvent receives events raised through
 * EventManager: it changes morale on crits, deaths and damage to a charmer, keeps the Lone Wolf
 * aura in step with ally positions, and cleans up charm and guardian angel effects. It then
 * triggers any simple passive listening for the same event type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections;
using System.Linq;
using UnityEngine.UI;
using MyBox;

public partial class BattleCharacter : MonoBehaviour, IInfoObject, IListener, System.IComparable, IStatObject
{
    /// <summary>
    /// Indexed by PlaySoundEffect, where an index at or above Count plays nothing.
    /// </summary>
    public List<AudioClip> AudioClips = new List<AudioClip>();
    /// <summary>
    /// In handleEvent, while this character is alive, each entry whose EventType matches the
    /// incoming event triggers its RelatedBaseEffect on this character's own tiles.
    /// </summary>
    private List<SimplePassiveSkill> SimplePassiveSkillsEventListeners = new List<SimplePassiveSkill>();
    public List<BattleMapTile> ExecutedTargets = new();

    /// <summary>
    /// Serialized list that every lookup helper below searches. RemoveStatusEffect takes
    /// MORALE_SKILL effects out of MoraleActionEffects instead of this list.
    /// </summary>
    [SerializeField]
    private List<StatusEffect> StatusEffects = new();
    private List<StatusEffectsPopupInformation> StatusEffectPopups = new List<StatusEffectsPopupInformation>();
    /// <summary>
    /// Tiles this character stands on. GetCurrentHeight, the Lone Wolf distance check and passive
    /// triggers all read this list, and a character can span more than one tile.
    /// </summary>
    public List<BattleMapTile> BattleMapTiles = new();

    private List<SpriteRenderer> AllSpriteRenderers = new();

    private string CurrentLineToSpeak = "";

    public List<EnhanceNextSkillEffect.EnhancementTypes> EnhanceNextSkillEffectTypesToRemove = new();

    private List<BattleCharacter> DamageTransferHex = new();

    private Color MainDissolveColor = new(1, 0.3420409f, 0);

    private List<BaseCharacter.BattleDialogue> BattleDialogues = new();
    /// <summary>
    /// When RemoveStatusEffect empties this list, the shared MoraleStatus object is hidden.
    /// </summary>
    public List<MoraleAction> MoraleActionEffects = new();

    public List<ActiveSkillStance> ActiveStances = new();

    private List<OutAction> NonRepeatableActions = new();

    public List<string> InteractableTileTriggered = new();

    private Dictionary<SimplePassiveSkill.SimplePassiveTypes, List<SimplePassiveSkill>> CachedSimplePassiveSkills = new();

    public List<StatusEffect> StatusEffectsToRemoveOnAnyEndTurn = new();

    /// <summary>
    /// Coroutine that raises one event carrying this character as BATTLECHARACTER_USER and the
    /// particle effect as an int. HIT, CRIT and GLANCING_BLOW all raise HIT, DODGE and BLOCK raise
    /// their own events, and any other result raises PLAY_PARTICLE_EFFECT. ParticleEffects.NONE
    /// raises nothing.
    /// </summary>
    public IEnumerator PlayParticleEffect(UtilityClass.ParticleEffects particleEffect, AttackResults attackResult)
    {
        if (particleEffect != UtilityClass.ParticleEffects.NONE)
        {
            InfoObject infoObject = new InfoObject();
            infoObject.infoObject = this;
            infoObject.infoObjectInt = (int)particleEffect;
            infoObject.InfoType = InfoObject.InfoTypes.BATTLECHARACTER_USER;
            List<InfoObject> infoObjects = new();
            infoObjects.Add(infoObject);
            switch(attackResult)
            {
                case AttackResults.HIT:
                    {
                        EventManager.triggerEvent(Event.EventTypes.HIT, infoObjects);
                    }
                    break;
                case AttackResults.CRIT:
                    {
                        EventManager.triggerEvent(Event.EventTypes.HIT, infoObjects);
                    }
                    break;
                case AttackResults.GLANCING_BLOW:
                    {
                        EventManager.triggerEvent(Event.EventTypes.HIT, infoObjects);
                    }
                    break;
                case AttackResults.DODGE:
                    {
                        EventManager.triggerEvent(Event.EventTypes.DODGE, infoObjects);
                    }
                    break;
                case AttackResults.BLOCK:
                    {
                        EventManager.triggerEvent(Event.EventTypes.BLOCK, infoObjects);
                    }
                    break;
                default:
                    {
                        EventManager.triggerEvent(Event.EventTypes.PLAY_PARTICLE_EFFECT, infoObjects);
                    }
                    break;
            }
            // Also raises SNEAK_ATTACK with the same info when the acting character has a skill
            // queued and its sneak-attack target list contains this character. The null check on
            // the list comes first, so Contains is never called on null.
            if(BattleManager.GetCurrentActingCharacter().CurrentTargets.TargetSneakAttack != null 
                && BattleManager.GetCurrentActingCharacter().CurrentSkillToExecute != null && BattleManager.GetCurrentActingCharacter().CurrentTargets.TargetSneakAttack.Contains(this))
            {
                EventManager.triggerEvent(Event.EventTypes.SNEAK_ATTACK, infoObjects);
            }
        }
        // The events above fire synchronously before this single yield, so callers that wait on
        // the coroutine resume one frame after they were raised.
        yield return null;
    }

    /// <summary>
    /// Like the three helpers below, this filters by the reported StatusEffectType before casting.
    /// An effect that reports SIMPLE but is not a SimpleStatusEffect makes Cast throw. Returns the
    /// first match in list order, or null.
    /// </summary>
    public SimpleStatusEffect GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes simpleStatusEffectType)
    {
        return StatusEffects.Where(status => status.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE).Cast<SimpleStatusEffect>().ToList().FirstOrDefault(status => status.SimpleStatusEffectType == simpleStatusEffectType);
    }

    public RegenerationEffect GetRegenerationEffect(RegenerationEffect.RegenerationTypes regenerationType)
    {
        return StatusEffects.Where(status => status.GetStatusEffectType() == StatusEffect.StatusEffectTypes.REGENERATION).Cast<RegenerationEffect>().ToList().FirstOrDefault(status => status.RegenerationType == regenerationType);
    }
    public EnhanceNextSkillEffect GetEnhanceNextSkillEffect(EnhanceNextSkillEffect.EnhancementTypes enhancementType)
    {
        return StatusEffects.Where(status => status.GetStatusEffectType() == StatusEffect.StatusEffectTypes.ENHANCE_NEXT_SKILL).Cast<EnhanceNextSkillEffect>().ToList().FirstOrDefault(status => status.EnhancementType == enhancementType);
    }

    public StatusEffectDot GetStatusEffectDot(StatusEffectDot.DotTypes dotType)
    {
        return StatusEffects.Where(status => status.GetStatusEffectType() == StatusEffect.StatusEffectTypes.DOT).Cast<StatusEffectDot>().ToList().FirstOrDefault(status => status.DotType == dotType);
    }

    /// <summary>
    /// Picks uniformly among BUFF entries whose Debuff flag is set and returns null if there are
    /// none. Random.Range with ints excludes the upper bound, so with 3 debuffs the index is 0, 1
    /// or 2.
    /// </summary>
    public StatusEffectBuff GetRandomDebuffEffect()
    {
        List<StatusEffectBuff> allDebuffs = StatusEffects.Where(status => status.GetStatusEffectType() == StatusEffect.StatusEffectTypes.BUFF).Cast<StatusEffectBuff>().ToList();

        StatusEffectBuff chosenDebuff = null;
        List<StatusEffectBuff> stackableDebuffs = allDebuffs.Where(status => status.Debuff).ToList();
        if(stackableDebuffs.Count > 0)
        {
            //chooseOne of them
            chosenDebuff = stackableDebuffs[Random.Range(0, stackableDebuffs.Count)];
        }

        return chosenDebuff;
    }
    /// <summary>
    /// Removes one effect and reverses its visible side effects. ignoreCannotBeRemoved forces
    /// removal of protected effects, and noPopup hides the removal popup.
    /// </summary>
    public void RemoveStatusEffect(StatusEffect statusEffect, bool ignoreCannotBeRemoved = false, bool noPopup = false)
    {
        // A null effect, or a protected effect without the override, returns here with no OnRemove
        // call, no popup and no cache invalidation.
        if (statusEffect == null || (statusEffect.CannotBeRemoved && !ignoreCannotBeRemoved))
        {
            return;
        }

        // Set when a stackable simple effect has no stacks left, which suppresses the popup
        // further down.
        bool simpleRemoveOfStackable = false;
        if(statusEffect.GetStatusEffectType() != StatusEffect.StatusEffectTypes.MORALE_SKILL)
        {
            // Direct path: this exact instance is stored in the list. Its status object is only
            // deactivated, not destroyed.
            if(StatusEffects.Contains(statusEffect))
            {
                StatusEffects.Remove(statusEffect);
                if (statusEffect.GetStatusObject() != null)
                {
                    statusEffect.GetStatusObject().gameObject.SetActive(false);
                }
                if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE)
                {
                    SimpleStatusEffect simpleStatusEffect = statusEffect as SimpleStatusEffect;
                    // HIDDEN restores the white tint. FROZEN and CRYOSTASIS restore white and also
                    // re-enable CharacterAnimator.
                    if (simpleStatusEffect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.HIDDEN)
                    {
                        ChangeColor(Color.white);
                    }
                    else if (simpleStatusEffect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.FROZEN
                        || simpleStatusEffect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.CRYOSTASIS)
                    {
                        ChangeColor(Color.white);
                        CharacterAnimator.enabled = true;
                    }
                    else if (simpleStatusEffect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.BARRIER)
                    {
                        // Removing BARRIER zeroes CurrentShield, so no shield remains.
                        CurrentShield = 0;
                    }
                    else if (simpleStatusEffect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.CHARMED)
                    {
                        // Clearing Charmer and dropping the ON_CHARACTER_DAMAGED listener stops
                        // the morale loss that handleEvent applies when the charmer is damaged.
                        Charmer = null;
                        EventManager.RemoveListener(this, Event.EventTypes.ON_CHARACTER_DAMAGED);
                    }
                    if(simpleStatusEffect.IsStackable())
                    {
                        simpleRemoveOfStackable = simpleStatusEffect.GetStackAmount(this) <= 0;
                    }
                }
            }
            else if(statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE)
            {
                // The instance is not in the list but is a stackable simple effect. It is treated
                // as one stack of the stored effect with the same subtype: removed from that
                // container, and the container leaves the list once its stack amount reaches
                // exactly zero.
                SimpleStatusEffect simpleStatusEffect = statusEffect as SimpleStatusEffect;
                if(simpleStatusEffect.IsStackable())
                {
                    SimpleStatusEffect statusEffectToSet = GetSimpleStatusEffect(simpleStatusEffect.SimpleStatusEffectType);
                    if(statusEffectToSet != null)
                    {
                        statusEffectToSet.RemoveSubSimpleStatusEffect(simpleStatusEffect);
                        if(statusEffectToSet.GetStackAmount(this) == 0)
                        {
                            StatusEffects.Remove(statusEffectToSet);
                        }
                    }
                    // The popup flag is taken from the removed sub-effect's own stack amount, not
                    // from the container's.
                    simpleRemoveOfStackable = simpleStatusEffect.GetStackAmount(this) <= 0;
                }
            }
        }
        else
        {
            // Morale actions live in MoraleActionEffects. The shared morale indicator is hidden
            // only when the last one is removed.
            MoraleActionEffects.Remove(statusEffect as MoraleAction);
            if (MoraleActionEffects.Count == 0)
            {
                StatusEffecGameObjectEffects.MoraleStatus.SetActive(false);
            }
        }
        // Runs on every path past the guard, including when the effect was found in neither list.
        statusEffect.OnRemove(this);
        //Placed at the end to provide as much information as possible
        if (!noPopup && !simpleRemoveOfStackable)
        {
            // The popup is shown unless noPopup is set or a stack was just exhausted.
            PopupController.setUp(statusEffect, false, true);
        }
        // Called last, after the list has changed and OnRemove has run.
        InvalidCaches();
    }
    /// <summary>
    /// Filters TotalSkills by IsPassive and casts, building a new list on every call. The trigger
    /// queries below build on this.
    /// </summary>
    public List<PassiveSkill> GetPassiveSkills()
    {
        return TotalSkills.Where(skill => skill.IsPassive()).Cast<PassiveSkill>().ToList();
    }

    /// <summary>
    /// Passive trigger skills of one trigger type, in TotalSkills order.
    /// </summary>
    public List<PassiveStatusEffectTrigger> GetPassiveStatusEffectTrigger(PassiveStatusEffectTrigger.TriggerTypes triggerType)
    {
        return GetPassiveSkills().Where(skill => skill.GetPassiveType() == PassiveSkill.PassiveTypes.TRIGGER).Cast<PassiveStatusEffectTrigger>().ToList().Where(trigger => trigger.TriggerType == triggerType).ToList();
    }

    /// <summary>
    /// Passive triggers that fire on a stack-amount condition, both the
    /// ON_STATUSEFFECT_STACKAMOUNT_MET and ON_STATUSEFFECT_STACKAMOUNT_NOTMET variants.
    /// </summary>
    public List<PassiveStatusEffectTrigger> GetPassiveStatusEffectTriggerCounters()
    {
        return GetPassiveSkills().Where(skill => skill.GetPassiveType() == PassiveSkill.PassiveTypes.TRIGGER).Cast<PassiveStatusEffectTrigger>().ToList().Where(trigger => trigger.TriggerType == PassiveStatusEffectTrigger.TriggerTypes.ON_STATUSEFFECT_STACKAMOUNT_MET || trigger.TriggerType == PassiveStatusEffectTrigger.TriggerTypes.ON_STATUSEFFECT_STACKAMOUNT_NOTMET).ToList();
    }

    /// <summary>
    /// Records the layer in CurrentLayer, then applies it to the floating bars and the sorting
    /// group.
    /// </summary>
    public void ChangePermanentLayer(int index)
    {
        CurrentLayer = index;
        ChangeAllLayer(index);
    }
    /// <summary>
    /// Changes only TemporaryLayer and the sorting group, leaving CurrentLayer holding the last
    /// permanent layer. The value goes straight to SortingGroup.sortingLayerID, so it must be a
    /// sorting layer ID.
    /// </summary>
    public void ChangeBattleCharacterLayer(int index)
    {
        TemporaryLayer = index;
        SortingGroup.sortingLayerID = index;
    }

    public void ChangeAllLayer(int index)
    {
        FloatingBarsUI.ChangeLayer(index);
        ChangeBattleCharacterLayer(index);
    }

    /// <summary>
    /// Floating bars get order + 1 so they draw above the character in the same layer: order 5 puts
    /// the bars at 6. The hidden-portrait canvas shares the character's own order.
    /// </summary>
    public void ChangeSortingOrder(int order)
    {
        SortingGroup.sortingOrder = order;
        if (FloatingBarsUI != null)
        {
            FloatingBarsUI.ChangeSortingOrder(order + 1);
        }
        if(HiddenCharacterPortraitCanvas != null)
        {
            HiddenCharacterPortraitCanvas.sortingOrder = order;
        }
    }

    /// <summary>
    /// Tints the character and records the tint, by passing true to the overload below.
    /// </summary>
    public void ChangeColor(Color color)
    {
        ChangeColor(color, true);
    }

    /// <summary>
    /// CurrentColor records only white, HIDDEN_COLOR or FROZEN_COLOR, and only when currentColor is
    /// true. Any other color, or a call with false, tints the sprites without changing the recorded
    /// color.
    /// </summary>
    public void ChangeColor(Color color, bool currentColor)
    {
        if (currentColor && (color == Color.white || color == UtilityClass.HIDDEN_COLOR || color == UtilityClass.FROZEN_COLOR))
        {
            CurrentColor = color;
        }
        ChangeColorRecursive(gameObject.transform, color);
    }

    /// <summary>
    /// Depth-first walk that tints children before their parent, setting _MainColor on every
    /// SpriteRenderer found. Reading Renderer.material gives each renderer its own material
    /// instance, so other objects sharing the material keep their tint.
    /// </summary>
    private void ChangeColorRecursive(Transform parent, Color color)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            ChangeColorRecursive(parent.transform.GetChild(i), color);
        }

        SpriteRenderer spriteRenderer = parent.gameObject.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.material.SetVector("_MainColor", color);
        }
    }

    /// <summary>
    /// Does nothing when there is no GlobalSoundManager or the index is at or above the clip count.
    /// </summary>
    public void PlaySoundEffect(int i)
    {
        if (GlobalSoundManager != null && AudioClips.Count > i)
        {
            GlobalSoundManager.PlayEffectSound(AudioClips[i], false);
        }
    }

    /// <summary>
    /// Highest Height among occupied tiles, starting from 0. Heights 1 and 3 give 3, and an empty
    /// tile list or all-negative heights give 0.
    /// </summary>
    public int GetCurrentHeight()
    {
        int currentHeight = 0;
        foreach(BattleMapTile mapTile in BattleMapTiles)
        {
            if(mapTile.Height > currentHeight)
            {
                currentHeight = mapTile.Height;
            }
        }
        return currentHeight;
    }

    /// <summary>
    /// Does nothing while the GameObject is inactive. Otherwise it handles the event in the switch,
    /// then triggers matching passive listeners if the character is alive.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (gameObject.activeSelf)
        {
            GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
            switch (eventType)
            {
                case Event.EventTypes.ON_CHARACTER_DAMAGED:
                    {
                        foreach(InfoObject infoObject in infoObjects)
                        {
                            // While charmed, each target entry that is the Charmer costs this
                            // character 5 to 10 morale, since the int Random.Range excludes 11.
                            if(infoObject.InfoType == InfoObject.InfoTypes.BATTLECHARACTER_TARGET && infoObject.infoObject as BattleCharacter == Charmer)
                            {
                                ReduceMorale(Random.Range(5, 11), false);
                            }
                        }
                    }
                    break;
                case Event.EventTypes.UPDATE_KEYBINDINGS:
                    {
                        // Refreshes the aura only once BattleManager is assigned.
                        if (BattleManager != null)
                        {
                            UpdateAuraEffect();
                        }
                    }
                    break;
                case Event.EventTypes.CRITICAL_HIT:
                    {
                        //on crit if i am adventurer
                        BattleCharacter userCharacter = null;
                        BattleCharacter targetCharacter = null;

                        // If several entries share a type, the last user entry and the last target
                        // entry are the ones used.
                        foreach (InfoObject infoObject in infoObjects)
                        {
                            if (infoObject.InfoType == InfoObject.InfoTypes.BATTLECHARACTER_USER)
                            {
                                userCharacter = infoObject.infoObject as BattleCharacter;
                            }
                            else if (infoObject.InfoType == InfoObject.InfoTypes.BATTLECHARACTER_TARGET)
                            {
                                targetCharacter = infoObject.infoObject as BattleCharacter;
                            }
                        }

                        if (targetCharacter != null && userCharacter != null)
                        {
                            // For an ally's crit, an adventurer who landed the crit has a 50%
                            // chance to queue a speech line and gains morale from the full range.
                            // Other allied adventurers gain from the halved bounds: a 4 to 10
                            // range becomes Random.Range(2, 5), so 2 to 4.
                            if (BattleManager.AreAllies(userCharacter, this) && character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER) //on critical if adventurer
                            {
                                if(userCharacter == this)
                                {
                                    if(UtilityClass.RandomChance(50))
                                    {
                                        SetCurrentLineToSpeak(Personality.SpeechSitutations.CRITICAL_HIT, null);
                                    }
                                    RestoreMorale(Random.Range(globalVariableTable.AdventurerCritMoraleGain.MinValue, globalVariableTable.AdventurerCritMoraleGain.MaxExclValue));
                                }
                                else
                                {
                                    RestoreMorale(Random.Range(globalVariableTable.AdventurerCritMoraleGain.MinValue / 2, globalVariableTable.AdventurerCritMoraleGain.MaxExclValue / 2));
                                }
                            }
                            else if (!BattleManager.AreAllies(userCharacter, this) && BattleManager.AreAllies(targetCharacter, this) && character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER && (character as Character).GetTrait("221bc8fb-0a97-44e3-bbf4-fcfa0971c171") == null) //on critical if I am enemy
                            {
                                // An opposing crit on one of this character's allies costs an
                                // adventurer morale through ReduceMoraleBase, unless it has the
                                // trait with the id checked above.
                                ReduceMoraleBase(Random.Range(globalVariableTable.EnemyCritMoraleLoss.MinValue, globalVariableTable.EnemyCritMoraleLoss.MaxExclValue), false);
                            }
                        }
                    }
                    break;
                case Event.EventTypes.POSITION_CHANGED:
                    {
                        foreach (InfoObject infoObject in infoObjects)
                        {
                            if (infoObject.InfoType == InfoObject.InfoTypes.BATTLECHARACTER_USER)
                            {
                                BattleCharacter battleCharacter = infoObject.infoObject as BattleCharacter;
                                // Moves are ignored while the battle stage is NONE, and only moves
                                // by this character or its allies are considered.
                                if (BattleManager.GetBattleStage() != BattleManagerV2.BattleMenuStages.NONE)
                                {
                                    if (battleCharacter == this || BattleManager.AreAllies(battleCharacter, this))
                                    {
                                        if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER) //On Ally Moved
                                        {
                                            //Lone Wolf
                                            Trait loneWolf = (character as Character).GetTrait("f8ea0acf-e113-4e3c-a7b3-cdf9f6bf4f7d");
                                            if (loneWolf != null)
                                            {
                                                bool alone = true;
                                                //check if there are any allies within a distance of 3
                                                foreach (BattleCharacter ally in BattleManager.GetAllies(this, false))
                                                {
                                                    UnityEngine.Vector2Int closestTiles;
                                                    // Uses the closest air distance between the two
                                                    // groups of tiles. Any ally at distance 3 or less
                                                    // breaks the Lone Wolf condition, while an ally at
                                                    // distance 4 does not.
                                                    int distance = UtilityClass.GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(ally.BattleMapTiles, this.BattleMapTiles, out closestTiles);
                                                    //if distance if less or equal than 3, then not alone
                                                    if (distance <= 3)
                                                    {
                                                        alone = false;
                                                        break;
                                                    }
                                                }
                                                SimpleStatusEffect loneWolfAura = GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.LONEWOLF);
                                                // The aura is added only when alone and absent, and
                                                // removed (overriding CannotBeRemoved) only when not
                                                // alone and present, so repeated moves never stack
                                                // it.
                                                if (alone && loneWolfAura == null)
                                                {
                                                    // Instantiate makes a separate copy, so setting
                                                    // Magnitude from the trait's potency leaves
                                                    // RelatedStatusEffect unchanged.
                                                    StatusEffect loneWolfEffect = Instantiate(loneWolf.RelatedStatusEffect);
                                                    loneWolfEffect.Magnitude = UtilityClass.GetSimpleTraitPotency(loneWolf, TraitSimpleEffect.SimpleEffectTypes.LONEWOLF);
                                                    AddEffects(new List<StatusEffect>() { loneWolfEffect }, false, false);
                                                }
                                                else if (!alone && loneWolfAura != null)
                                                {
                                                    RemoveStatusEffect(loneWolfAura, true, false);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                case Event.EventTypes.DEATH:
                    {
                        //when there is a death and I am Character
                        if (infoObjects.Count > 0)
                        {
                            // Only the first info entry is read, and it must be the
                            // BATTLECHARACTER_USER that died.
                            InfoObject firstInfo = infoObjects[0];
                            if (firstInfo.InfoType == InfoObject.InfoTypes.BATTLECHARACTER_USER)
                            {
                                BattleCharacter relatedBattleCharacter = firstInfo.infoObject as BattleCharacter;
                                if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
                                {
                                    Character relatedCharacter = character as Character;
                                    // Applies when another adventurer dies and this adventurer
                                    // lacks the trait with that id. Base loss is 8 to 10,
                                    // multiplied by the relationship factor.
                                    if (relatedBattleCharacter.character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER && relatedBattleCharacter != this && relatedCharacter.GetTrait("221bc8fb-0a97-44e3-bbf4-fcfa0971c171") == null)
                                    {
                                        Character deadCharacter = relatedBattleCharacter.character as Character;
                                        RelationShip relationship = relatedCharacter.GetRelationshipTo(deadCharacter);
                                        List<VariableReplacer> variableReplacers = new();
                                        // Both placeholders are replaced with the dead character's
                                        // name for any speech line below.
                                        variableReplacers.Add(new VariableReplacer("#HERONAME", deadCharacter.GetName(TextManager)));
                                        variableReplacers.Add(new VariableReplacer("#CHARACTER1", deadCharacter.GetName(TextManager)));
                                        int baseMoraleLoss = Random.Range(8, 11);
                                        float multiplierMoraleLossRel = 1.0f;
                                        //if there is a relationship
                                        if (relationship != null)
                                        {
                                            switch(relationship.RelationStage)
                                            {
                                                case RelationShip.RelationStages.AQUAINTANCE:
                                                    {
                                                        multiplierMoraleLossRel = 1.0f;
                                                        // Speech in most relationship cases needs both
                                                        // IsCharacterDead and a chance roll. LOVER always
                                                        // queues a line, and OATHSWORN needs only
                                                        // IsCharacterDead.
                                                        if(deadCharacter.IsCharacterDead() && UtilityClass.RandomChance(25))
                                                        {
                                                            SetCurrentLineToSpeak(Personality.SpeechSitutations.NORMAL_ALLY_DEATH, variableReplacers);
                                                        }
                                                    }
                                                    break;
                                                case RelationShip.RelationStages.FRIEND:
                                                    {
                                                        multiplierMoraleLossRel = 2.0f;
                                                        if(deadCharacter.IsCharacterDead() && UtilityClass.RandomChance(33))
                                                        {
                                                            SetCurrentLineToSpeak(Personality.SpeechSitutations.FRIEND_ALLY_DEATH, variableReplacers);
                                                        }
                                                    }
                                                    break;
                                                case RelationShip.RelationStages.LOVER:
                                                    {
                                                        multiplierMoraleLossRel = 4.0f;
                                                        SetCurrentLineToSpeak(Personality.SpeechSitutations.LOVER_ALLY_DEATH, variableReplacers);
                                                    }
                                                    break;
                                                case RelationShip.RelationStages.NEMESIS:
                                                    {
                                                        multiplierMoraleLossRel = 0.0f;
                                                        if(deadCharacter.IsCharacterDead() && UtilityClass.RandomChance(50))
                                                        {
                                                            SetCurrentLineToSpeak(Personality.SpeechSitutations.NEMESIS_ALLY_DEATH, variableReplacers);
                                                        }
                                                    }
                                                    break;
                                                case RelationShip.RelationStages.OATHSWORN:
                                                    {
                                                        multiplierMoraleLossRel = 3.0f;
                                                        if (deadCharacter.IsCharacterDead())
                                                        {
                                                            SetCurrentLineToSpeak(Personality.SpeechSitutations.OATHSWORN_ALLY_DEATH, variableReplacers);
                                                        }
                                                    }
                                                    break;
                                                case RelationShip.RelationStages.RIVAL:
                                                    {
                                                        multiplierMoraleLossRel = 0.5f;
                                                        if (deadCharacter.IsCharacterDead() && UtilityClass.RandomChance(33))
                                                        {
                                                            SetCurrentLineToSpeak(Personality.SpeechSitutations.RIVAL_ALLY_DEATH, variableReplacers);
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            if (deadCharacter.IsCharacterDead() && UtilityClass.RandomChance(25))
                                            {
                                                SetCurrentLineToSpeak(Personality.SpeechSitutations.NORMAL_ALLY_DEATH, variableReplacers);
                                            }
                                        }

                                        // Worked values: base 9 with FRIEND (2.0) loses 18, and
                                        // with NEMESIS (0.0) loses 0. With RIVAL (0.5), 4.5
                                        // becomes 4, because Mathf.RoundToInt rounds halves to the
                                        // nearest even number.
                                        ReduceMoraleBase(Mathf.RoundToInt(baseMoraleLoss * multiplierMoraleLossRel), false);
                                    }
                                    else if (relatedBattleCharacter.GetBattleCharacterTypeTrue() == BattleCharacterTypes.ENEMY)
                                    {
                                        // An adventurer gains morale from the halved bounds of the
                                        // defeat-enemy range when an ENEMY-type character dies.
                                        RestoreMorale(Random.Range(globalVariableTable.AdventurerMoraleGainDefeatEnemy.MinValue / 2, globalVariableTable.AdventurerMoraleGainDefeatEnemy.MaxExclValue / 2));
                                    }
                                }
                                else
                                {
                                    //is enemy
                                    if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
                                    {
                                        RestoreMorale(Random.Range(globalVariableTable.AdventurerMoraleGainDefeatEnemy.MinValue / 2, globalVariableTable.AdventurerMoraleGainDefeatEnemy.MaxExclValue / 2));
                                    }
                                    // A non-hero with an EnemyAI passes every reported death to
                                    // CheckAllyDeath.
                                    if (!IsCharacterHero() && EnemyAI != null)
                                    {
                                        EnemyAI.CheckAllyDeath(relatedBattleCharacter);
                                    }
                                }
                                //for charmed removal
                                if (relatedBattleCharacter == Charmer)
                                {
                                    // The charm ends when the Charmer dies. If no CHARMED effect
                                    // is present, the lookup returns null, which
                                    // RemoveStatusEffect ignores.
                                    RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CHARMED), true, false);
                                }

                                if (relatedBattleCharacter == DamageTransferGuardianAngel)
                                {
                                    // Same cleanup when the guardian angel dies: the
                                    // GUARDIAN_ANGEL effect is removed, overriding
                                    // CannotBeRemoved.
                                    RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.GUARDIAN_ANGEL), true, false);
                                }
                            }
                        }

                    }
                    break;
            }
            // Runs after the switch for every event type. Each matching passive fires on this
            // character's own tiles with a HIT result.
            if (!IsDead())
            {
                foreach (SimplePassiveSkill passive in SimplePassiveSkillsEventListeners)
                {
                    if (passive.EventType == eventType)
                    {
                        passive.RelatedBaseEffect.TriggerEffect(this, BattleMapTiles, AttackResults.HIT, false);
                    }
                }
            }
        }
        
    }

    /// <summary>
    /// -1 means no range. An AI character copies its preferred engagement ranges. Any other
    /// character takes the largest range among its usable equipped skills: ALL, ENEMY and
    /// ENEMY_AND_ALLY skills raise the hostile range, and ALLY skills raise the support range.
    /// Usable hostile skills with ranges 2 and 5 give 5.
    /// </summary>
    public void SetCurrentInfluenceRange()
    {
        CurrentHostileInfluenceRange = -1;
        CurrentSupportInfluenceRange = -1;
        if(EnemyAI != null)
        {
            CurrentHostileInfluenceRange = EnemyAI.PreferredHostileEngangementRange;
            CurrentSupportInfluenceRange = EnemyAI.PreferredSupportEngangementRange;
        }
        else
        {
            foreach (ActiveSkill activeSkill in GetAllActiveEquippedSkills())
            {
                if (activeSkill.CanBeUsed(this))
                {
                    BattleManagerV2.TargetInformations targetInformations = activeSkill.GetTargetInformations(this);
                    //activeskill targets ally or enemies && range larger than influence range
                    if (targetInformations.TargetType == ActiveSkill.TargetTypes.ALL ||
                        targetInformations.TargetType == ActiveSkill.TargetTypes.ENEMY || targetInformations.TargetType == ActiveSkill.TargetTypes.ENEMY_AND_ALLY)
                    {
                        //for hostile intention
                        if (CurrentHostileInfluenceRange < targetInformations.Range)
                        {
                            CurrentHostileInfluenceRange = targetInformations.Range;
                        }
                    }
                    else if (targetInformations.TargetType == ActiveSkill.TargetTypes.ALL ||
                        targetInformations.TargetType == ActiveSkill.TargetTypes.ALLY || targetInformations.TargetType == ActiveSkill.TargetTypes.ENEMY_AND_ALLY)
                    {
                        //for support intention
                        if (CurrentSupportInfluenceRange < targetInformations.Range)
                        {
                            CurrentSupportInfluenceRange = targetInformations.Range;
                        }
                    }
                }
            }
        }
    }
    //Battle Stat Cache
    private class BattleStatValueCacheStruct
    {
        /// <summary>
        /// Cached value for one stat, meaningful only while Valid is true.
        /// </summary>
        public int BattleStatValue;
        public bool Valid;
        public BattleStatValueCacheStruct()
        {

        }
    }
    /// <summary>
    /// Holds at most one cache entry per BattleStats key.
    /// </summary>
    private Dictionary<UtilityClass.BattleStats, BattleStatValueCacheStruct> BattleStatValueCaches = new();

    /// <summary>
    /// Forwards to GetCurrentBattleStat, which supplies the result.
    /// </summary>
    public int GetBattleStatValue(UtilityClass.BattleStats battleStat)
    {
        return GetCurrentBattleStat(battleStat);
    }
}
