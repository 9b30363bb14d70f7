/*
 * Sets up and answers questions about one combatant's battle state: speech lines, hit points and
 * morale taken from the wrapped base character, skill and passive lookups, tile occupancy and
 * placement, and the outcome of an attack against it. setCharacter builds the battle copy of a
 * character. It instantiates the character's skills, turns status-effect passives, quest-map
 * effects and trait effects into status effects sourced from this combatant, and prepares counter
 * and friendship skills with pools from the battle manager's effects pool. Simple passive lookups
 * are cached per passive type in CachedSimplePassiveSkills and stay valid only until
 * InvalidateSimplePassiveSkillsCaches clears them. GetAttackResult draws one roll from 1 to 100,
 * tests it against both the hit chance and the crit chance from GetTotalCritChance, and logs the
 * result.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using static BaseSkill;
using UnityEngine.Events;
using System.Runtime.CompilerServices;
using static TraitEffect;
using static StatusEffect;

public partial class BattleCharacter : MonoBehaviour, IInfoObject, IListener, IComparable, IStatObject
{
    /// <summary>
    /// Only adventurers pick a line from their personality. For any other character type,
    /// CurrentLineToSpeak keeps whatever it held before this call.
    /// </summary>
    public void SetCurrentLineToSpeak(Personality.SpeechSitutations speechSitutation, List<VariableReplacer> variableReplacers = null)
    {
        if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
        {
            Character characterToSpeak = character as Character;
            CurrentLineToSpeak = characterToSpeak.GetARandomLine(speechSitutation, TextManager, variableReplacers);
        }
    }

    /// <summary>
    /// Sets the line directly, skipping the personality lookup and the character type check.
    /// </summary>
    public void SetCurrentLineToSpeak(string line)
    {
        CurrentLineToSpeak = line;
    }

    public string GetCurrentLineToSpeak()
    {
        return CurrentLineToSpeak;
    }


    public int GetCurrentMorale()
    {
        return character.GetCurrentMorale();
    }

    /// <summary>
    /// Hit points are stored on the wrapped base character, so SetOriginalCharacter and anything
    /// else that writes them there is reflected here.
    /// </summary>
    public int GetCurrentHitPoints()
    {
        return character.getCurrentHitpoints();
    }

    /// <summary>
    /// Returns the first match in TotalSkills order, or null when the cached list is empty. The
    /// pattern match also yields null if the lookup returned no list.
    /// </summary>
    public SimplePassiveSkill GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes simplePassiveType)
    {
        if (GetSimplePassiveSkillsMultiple(simplePassiveType) is List<SimplePassiveSkill> passives && passives.Count > 0 )
        {
            return passives[0];
        }
        return null;
    }

    //Called when a new passive is added or removed.
    private void InvalidateSimplePassiveSkillsCaches()
    {
        // Clearing the whole dictionary makes every passive type be rebuilt lazily on its next
        // GetSimplePassiveSkillsMultiple call.
        CachedSimplePassiveSkills.Clear();
    }

    /// <summary>
    /// On the first request for a type, filters the equipped passives to SIMPLE ones, casts them,
    /// keeps those of the requested type and stores the list. Later calls hand back that same
    /// stored list, so a caller that edits it also changes the cache.
    /// </summary>
    public List<SimplePassiveSkill> GetSimplePassiveSkillsMultiple(SimplePassiveSkill.SimplePassiveTypes simplePassiveType)
    {
        // Empty results are cached too, so a type the character lacks costs one scan until the
        // cache is invalidated.
        if (!CachedSimplePassiveSkills.ContainsKey(simplePassiveType))
        {
            CachedSimplePassiveSkills.Add(simplePassiveType,
            GetAllPassiveEquippedSkills().Where(passive => passive.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE)
            .Cast<SimplePassiveSkill>().ToList().Where(simplePassive => simplePassive.SimplePassiveType == simplePassiveType).ToList());
        }
        return CachedSimplePassiveSkills.GetValueOrDefault(simplePassiveType, null);
    }

    /// <summary>
    /// Builds a new list each call, with morale action effects first and regular status effects
    /// after. Adding to or removing from it leaves both source lists unchanged.
    /// </summary>
    public List<StatusEffect> GetStatusEffects()
    {
        List<StatusEffect> allEffects = new List<StatusEffect>();
        allEffects.AddRange(MoraleActionEffects);
        allEffects.AddRange(StatusEffects);
        return allEffects;
    }

    public BaseCharacter GetBaseCharacter()
    {
        return character;
    }

    public bool IsExhausted()
    {
        // Exhaustion is not a separate flag. It is the presence of an EXHAUSTED simple status
        // effect.
        return (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.EXHAUSTED) != null);
    }

    public bool CanOccupyTile(BattleMapTile battleMapTile)
    {
        if (battleMapTile == null)
        {
            return false;
        }
        // This differs from CanOccupyTileIgnoreCharacters only in the character list handed to
        // UtilityClass.CanPass: here the list holds just this character.
        return UtilityClass.CanPass(Size, battleMapTile, new List<BattleCharacter> { this }, battleMapTile);
    }

    public bool CanOccupyTileIgnoreCharacters(BattleMapTile battleMapTile)
    {


        if (battleMapTile == null)
        {
            
            return false;
        }
        // Passes every living battle character to UtilityClass.CanPass, instead of only this one.
        return UtilityClass.CanPass(Size, battleMapTile, BattleManager.GetAllLivingBattleCharacters(), battleMapTile);
    }

    public void SetPosition(BattleMapTile battleMapTile)
    {
        //remove old tiles
        foreach (BattleMapTile battleMapTileC in BattleMapTiles)
        {
            // The character leaves its old footprint before joining the new one. If removal came
            // after registration, tiles shared by both footprints would end up without the
            // character.
            battleMapTileC.RemoveBattleCharacter(this);
        }
        //Bigger characters may spit       
        BattleMapTiles = UtilityClass.GetRelatedTilesForCharacterSize(Size, battleMapTile);
        foreach (BattleMapTile battleMapTileB in BattleMapTiles)
        {
            // For sizes above 0, the footprint comes from
            // UtilityClass.GetRelatedTilesForCharacterSize, so the character is registered on
            // several tiles.
            battleMapTileB.SetBattleCharacter2(this);
        }

        // The sorting order is taken from the anchor tile passed in, not from the other footprint
        // tiles.
        ChangeSortingOrder(battleMapTile.GetOrderForBattleCharacter(this));

    }

    public Vector3 GetTransformPosition(BattleMapTile battleMapTile)
    {
        
        // Size 0 uses the tile's own position. Larger sizes average the transform positions of the
        // whole footprint. For example, two tiles at x 0 and x 1 give x 0.5.
        if (Size == 0)
        {
            return battleMapTile.GetPosition();
        }
        List<BattleMapTile> tiles = UtilityClass.GetRelatedTilesForCharacterSize(Size, battleMapTile);
        Vector3 averageVector = new();
        foreach (BattleMapTile battleMapTileB in tiles)
        {
            averageVector += battleMapTileB.transform.position;
        }

        averageVector /= tiles.Count;

        return averageVector;
    }

    private void SetBaseNonPlayableCharacter(BaseNonPlayableCharacter baseEnemy)
    {
        //Instantiate all skills
        List<BaseSkill> baseSkillsOriginal = character.GetAllSkills();
        foreach (BaseSkill baseSkill in baseSkillsOriginal)
        {
            BaseSkill skill = baseSkill.GetNewInstance() as BaseSkill;
            AddSkill(skill);
        }

        Size = baseEnemy.Size;
        // Instantiate clones the AI asset, so enemies sharing one AI asset each get their own copy
        // to initialise with this combatant.
        EnemyAI = Instantiate(baseEnemy.AI);
        EnemyAI.Init(this);

        // The starting influence ranges come from the AI's preferred engagement ranges.
        CurrentHostileInfluenceRange = EnemyAI.PreferredHostileEngangementRange;
        CurrentSupportInfluenceRange = EnemyAI.PreferredSupportEngangementRange;
    }


    public List<ActiveSkill> GetAllActiveEquippedSkills() {
        
            // Keeps TotalSkills order. Multiple-choice skills appear here as their single
            // container entry.
            List<ActiveSkill> skills = new();
            foreach (BaseSkill baseSkill in TotalSkills)
            {
                if (!baseSkill.IsPassive())
                {
                    ActiveSkill activeSkill = baseSkill as ActiveSkill;
                    skills.Add(activeSkill);
                }
            }
            return skills;
    }

    public List<ActiveSkill> GetAllActiveEquippedSkillsNoMultiple()
    {

        // Replaces each multiple-choice container with its choices. For example, [Slash,
        // Choice{Fire, Ice}] becomes [Slash, Fire, Ice]. The exact type comparison means a
        // subclass of ActiveSkillMultipleChoice stays as one entry.
        List<ActiveSkill> skills = new();
        foreach (BaseSkill baseSkill in TotalSkills)
        {
            if (!baseSkill.IsPassive())
            {
                ActiveSkill activeSkill = baseSkill as ActiveSkill;
                if (activeSkill.GetType() != typeof(ActiveSkillMultipleChoice))
                {
                    skills.Add(activeSkill);
                } else
                {
                    foreach (ActiveSkill skill in (activeSkill as ActiveSkillMultipleChoice).SkillChoices)
                    {
                        skills.Add(skill);
                    }
                }

            }
        }
        return skills;
    }

    public List<PassiveSkill> GetAllPassiveEquippedSkills()
    {
        // Keeps only skills whose IsPassive is true, in TotalSkills order.
        List<PassiveSkill> skills = new();
        foreach (BaseSkill baseSkill in TotalSkills)
        {
            if (baseSkill.IsPassive())
            {
                PassiveSkill passiveSkill = baseSkill as PassiveSkill;
                skills.Add(passiveSkill);
            }
        }
        return skills;
    }

    public void setCharacter(BaseCharacter baseCharacter, BattleManagerV2 battleManager)
    {
        // The order matters. BattleManager must be set before SetCharacter, because it reads
        // BattleManager.EffectsPool. The character field must be set before
        // SetBaseNonPlayableCharacter, because it reads character.GetAllSkills.
        Init();
        BattleDialogues = new List<BaseCharacter.BattleDialogue>();
        // The dialogues are copied into a new list, so adding or removing entries during battle
        // leaves the base character's list untouched.
        BattleDialogues.AddRange(baseCharacter.BattleDialogues);
        BattleManager = battleManager;
        GlobalDatabase = battleManager.GlobalDatabase;
        CurrentColor = Color.white;
        this.character = baseCharacter;
        this.CurrentPosition = character.Position;
        this.DeathBlowResistDebuff = 0f;
        if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
        {
            // Adventurers always occupy a single tile. Other characters take their size from their
            // non-playable definition.
            Size = 0;
            SetCharacter(baseCharacter as Character); 

        } else
        {
            SetBaseNonPlayableCharacter(baseCharacter as BaseNonPlayableCharacter);
        }
        // Flying is reset after the skills exist and is then set again from the FLYER passive in
        // the scan below.
        Flying = false;

        // Scans the passives added by either branch above. Status-effect passives become new
        // status effect instances sourced from this combatant and are added in one batch.
        List<PassiveSkill> passiveSkills = TotalSkills.Where(skill => skill.IsPassive()).Cast<PassiveSkill>().ToList();
        if (passiveSkills != null)
        {
            List<StatusEffect> passiveEffects = new List<StatusEffect>();
            foreach (PassiveSkill passive in passiveSkills)
            {
                if (passive.GetPassiveType() == PassiveSkill.PassiveTypes.STATUS_EFFECT)
                {
                    
                    StatusEffect autoEffect = Instantiate((passive as StatusEffectPassive).StatusEffect);
                    autoEffect.SetSource(this);
                    passiveEffects.Add(autoEffect);

                }
                else if (passive.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE)
                {
                    SimplePassiveSkill simplePassive = (passive as SimplePassiveSkill);
                    if (simplePassive.SimplePassiveType == SimplePassiveSkill.SimplePassiveTypes.FLYER)
                    {
                        Flying = true;
                    } else if (simplePassive.SimplePassiveType == SimplePassiveSkill.SimplePassiveTypes.ATTACK_OF_OPPORTUNITY)
                    {
                        // Uses only the first related skill. If several ATTACK_OF_OPPORTUNITY
                        // passives exist, the last one scanned wins.
                        AttackOfOpportunitySkill = simplePassive.RelatedSkills.Value[0].GetNewInstance() as ActiveSkill;
                    }

                }

            }

            AddEffects(passiveEffects, false, true);
        }

        StatusEffectPopups.Clear();

        // Each combatant gets a fresh counter skill. For heroes it is adjusted by weapon type: bow
        // and staff make it ranged, while bow, daggers, fists and the two sword types add a
        // keyword tag. Spear and any other type, and all non-heroes, keep the global defaults.
        CounterSkill = GlobalVariableTable.GetInstance().CounterSkill.GetNewInstance() as ActiveSkill;
        if (IsCharacterHero())
        {
            switch ((character as Character).CharacterClass.WeaponType)
            {
                case BaseWeapon.WeaponTypes.BOW:

                    CounterSkill.TargetRangeType = ActiveSkill.TargetRangeTypes.RANGED;
                    CounterSkill.AddSkillTag(BaseSkill.SkillKeywords.BOW);

                    break;
                case BaseWeapon.WeaponTypes.DAGGERS:

                    CounterSkill.AddSkillTag(BaseSkill.SkillKeywords.DAGGER);

                    break;
                case BaseWeapon.WeaponTypes.FISTS:

                    CounterSkill.AddSkillTag(BaseSkill.SkillKeywords.FIST);

                    break;
                case BaseWeapon.WeaponTypes.STAFF:

                    CounterSkill.TargetRangeType = ActiveSkill.TargetRangeTypes.RANGED;

                    break;
                case BaseWeapon.WeaponTypes.SWORDSHIELD:
                case BaseWeapon.WeaponTypes.GREATSWORD:

                    CounterSkill.AddSkillTag(BaseSkill.SkillKeywords.SWORD);

                    break;
            }
        }
        // The pool is created after the range and tags are adjusted.
        CounterSkill.InstantiateItemPool(BattleManager.EffectsPool);


        //Instantiate all pools of the skills

        foreach (BaseSkill baseSkill in TotalSkills)
        {
            // Every skill gets its item pool. Active skills are expanded so that the choices
            // inside a multiple-choice skill are checked for limited uses too.
            baseSkill.InstantiateItemPool(BattleManager.EffectsPool);
            if (!baseSkill.IsPassive())
            {
                ActiveSkill skill = baseSkill as ActiveSkill;
                List<ActiveSkill> relevantSkills = new List<ActiveSkill>();
                if (skill.GetType() == typeof(ActiveSkillMultipleChoice))
                {
                    ActiveSkillMultipleChoice skillMulti = skill as ActiveSkillMultipleChoice;
                    relevantSkills.AddRange(skillMulti.SkillChoices);
                } else
                {
                    relevantSkills.Add(skill);
                }
                foreach (ActiveSkill relSkill in relevantSkills)
                {
                    if (relSkill.LimitedUses())
                    {
                        ActiveSkillLimited limitedSkill = relSkill as ActiveSkillLimited;

                        //Init the character's charges
                        if (limitedSkill.LimitedType == ActiveSkillLimited.LimitedTypes.PER_ENCOUNTER)
                        {
                            // Only PER_ENCOUNTER limited skills get their charges set here, from
                            // the base character. Other limited types are left as they are.
                            limitedSkill.InitCharges(character);                           

                        }
                    }
                }


            }
        }

        // The aura effect scales with footprint size. Size 0 gives scale 1, and size 1 gives scale
        // 2.
        StatusEffecGameObjectEffects.AuraEffectStatus.transform.localScale = Vector3.one * (Size + 1);

    }

    public void SetOriginalCharacter(BattleCharacter battleCharacter)
    {
        // With a source combatant, copies its maximum hit points as a battle stat value and its
        // current hit points onto this character. A null source only clears the reference and
        // leaves hit points unchanged.
        OriginalSourceCharacter = battleCharacter;
        if (battleCharacter != null)
        {
            character.setHitpoints(battleCharacter.GetBattleStatValue(UtilityClass.BattleStats.HITPOINTS));
            character.setCurrentHitpoints(battleCharacter.GetCurrentHitPoints());
        }
        
    }

    //some skills will trigger a free attack if a skill that is casted on a valid target, is the same as this skill.
    public void CheckSwarmAttack(ActiveSkill swarmSkill, BattleCharacter target, BattleCharacter initiator)
    {
        // Requires that the combatant can act and has a SWARM passive. At most one auto skill is
        // queued per call, because the method returns after the first match.
        if (CanAct() && GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SWARM) != null)
        {
            foreach (BaseSkill baseSkill in TotalSkills)
            {
                if (!baseSkill.IsPassive())
                {
                    ActiveSkill activeSkill = baseSkill as ActiveSkill;
                    // Matches by skill ID against entries of TotalSkills. A skill held inside a
                    // multiple-choice container is therefore not compared here, unlike in
                    // CheckShadowAttack.
                    if (activeSkill.ID == swarmSkill.ID && UtilityClass.ActiveSkillReachable(target, this, activeSkill))
                    {
                        // Selection is checked against the target's first footprint tile only.
                        if (target.BattleMapTiles[0].CanBeSelected(this, activeSkill.GetTargetInformations(this), activeSkill.TagRestrictions, BattleMapTiles, false, false))
                        {
                            
                            BattleManager.AddAutoSkillToExecute(this, target, initiator, activeSkill);
                            return;
                        }
                    }
                }
            }
        }
    }


    public void CheckShadowAttack(ActiveSkill skill, BattleCharacter target, BattleCharacter initiator)
    {
        if (CanAct())
        {
            // Has no passive requirement. The expanded list lets the choices inside a
            // multiple-choice skill match the incoming skill's ID, and the first reachable,
            // selectable match is queued.
            foreach (BaseSkill baseSkill in GetAllActiveEquippedSkillsNoMultiple())
            {
                if (!baseSkill.IsPassive())
                {
                    ActiveSkill activeSkill = baseSkill as ActiveSkill;
                    if (activeSkill.ID == skill.ID && UtilityClass.ActiveSkillReachable(target, this, activeSkill))
                    {
                        if (target.BattleMapTiles[0].CanBeSelected(this, activeSkill.GetTargetInformations(this), activeSkill.TagRestrictions, BattleMapTiles, false, false))
                        {

                            BattleManager.AddAutoSkillToExecute(this, target, initiator, activeSkill);
                            return;
                        }
                    }
                }
            }
        }
    }

    public void CheckFlying()
    {

        List<PassiveSkill> passives = TotalSkills.Where(skill => skill.IsPassive()).Cast<PassiveSkill>().ToList();
        // Resetting first means the flag clears when both the FLYER passive and the
        // ANGELIC_BLESSING status effect are gone.
        Flying = false;
        foreach (PassiveSkill passive in passives)
        {
            if (passive.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE)
            {
                SimplePassiveSkill simplePassive = (passive as SimplePassiveSkill);
                if (simplePassive.SimplePassiveType == SimplePassiveSkill.SimplePassiveTypes.FLYER)
                {
                    Flying = true;
                    return;
                }

            }

        }

        // Reached only when no FLYER passive exists, so the status effect is the second way to
        // fly.
        if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.ANGELIC_BLESSING) != null)
        {
            Flying = true;
            return;
        }

    }
    private void SetCharacter(Character character)
    {
        if (AppearanceManager != null)
        {
            // Appearance and the renderer list are refreshed only when an AppearanceManager is
            // present. The list is cleared before being refilled from the transform hierarchy.
            AppearanceManager.initAppearance();
            AllSpriteRenderers.Clear();
            GetAllSpriterenderers(transform);
        }
        // Additional skills are added before equipped ones, and each is a new instance, so edits
        // during battle stay off the character's own skill objects.
        List<BaseSkill> baseSkillsOriginal = character.GetAdditionalSkills();
        foreach (BaseSkill baseSkill in baseSkillsOriginal)
        {
            AddSkill(baseSkill.GetNewInstance() as BaseSkill);
        }
        List<BaseSkill> baseSkills = character.GetAllEquippedSkills(false);
        foreach (BaseSkill baseSkill in baseSkills)
        {
            AddSkill(baseSkill.GetNewInstance() as BaseSkill);
        }

        List<StatusEffect> effects = new List<StatusEffect>();
        // Quest-map effects and trait status effects are cloned and sourced from this combatant,
        // then added together at the end.
        foreach(QuestMapStatusEffect questMapEffect in character.GetQuestMapStatusEffects())
        {
            foreach (StatusEffect questStatusEffect in questMapEffect.StatusEffects)
            {
                StatusEffect autoEffect = Instantiate(questStatusEffect);
                autoEffect.SetSource(this);
                effects.Add(autoEffect);
            }       
        }
        foreach (Trait trait in character.GetTraits())
        {
            foreach (TraitEffect effect in trait.Effects)
            {
                if (effect.GetTraitEffectType() == TraitEffectTypes.STATUSEFFECT_TRAITEFFECT)
                {
                    StatusEffect autoEffect = Instantiate((effect as TraitStatusEffect).StatusEffect);
                    autoEffect.SetSource(this);
                    effects.Add(autoEffect);
                }
            }
        }

        // The friendship attack follows the weapon type. Fists and any unlisted type share the
        // melee skill, but only fists add the FIST tag.
        switch (character.CharacterClass.WeaponType)
        {
            case BaseWeapon.WeaponTypes.BOW:
                FriendShipSkill = GlobalVariableTable.GetInstance().FriendshipBowAttackSkill.GetNewInstance() as ActiveSkill;
                break;
            case BaseWeapon.WeaponTypes.STAFF:
                FriendShipSkill = GlobalVariableTable.GetInstance().FriendshipStaffAttackSkill.GetNewInstance() as ActiveSkill;
                break;
            case BaseWeapon.WeaponTypes.DAGGERS:
                FriendShipSkill = GlobalVariableTable.GetInstance().FriendshipDaggerAttackSkill.GetNewInstance() as ActiveSkill;
                break;
            case BaseWeapon.WeaponTypes.SWORDSHIELD:
            case BaseWeapon.WeaponTypes.GREATSWORD:
                FriendShipSkill = GlobalVariableTable.GetInstance().FriendshipSwordAttackSkill.GetNewInstance() as ActiveSkill;
                break;
            case BaseWeapon.WeaponTypes.FISTS:
                FriendShipSkill = GlobalVariableTable.GetInstance().FriendshipMeleeAttackSkill.GetNewInstance() as ActiveSkill;
                FriendShipSkill.AddSkillTag(BaseSkill.SkillKeywords.FIST);
                break;
            case BaseWeapon.WeaponTypes.SPEAR:
                FriendShipSkill = GlobalVariableTable.GetInstance().FriendshipSpearAttackSkill.GetNewInstance() as ActiveSkill;
                break;
            default:
                FriendShipSkill = GlobalVariableTable.GetInstance().FriendshipMeleeAttackSkill.GetNewInstance() as ActiveSkill;
                break;
        }
        // Relies on BattleManager having been assigned by setCharacter before this method runs.
        FriendShipSkill.InstantiateItemPool(BattleManager.EffectsPool);
        AddEffects(effects, false, true);
    }

    public AttackResults GetAttackResult(BattleCharacter attacker, ActiveSkill skill)
    {
        // Starts as HIT. Only enemy-affecting target types can be dodged, blocked or crit. Other
        // target types return HIT and log a hit chance of 100 and a crit chance of 0.
        AttackResults attackResult = AttackResults.HIT;
        int accuracy = attacker.GetCurrentBattleStat(UtilityClass.BattleStats.ACCURACY);
        //Setup Accuracy        
        //Overwrite accuracy.
        accuracy = skill.GetAccuracy(attacker);

        // Unity's integer Random.Range excludes its upper bound, so the roll is 1 to 100. This one
        // roll is used for both the hit test and the crit test.
        int randomAccuracy = UnityEngine.Random.Range(1, 101);

        int critChance = 0;
        int hitChance = 100;

        ActiveSkill.TargetTypes targetType = skill.GetTargetType(attacker);

        if (targetType == ActiveSkill.TargetTypes.ENEMY || targetType == ActiveSkill.TargetTypes.ENEMY_AND_ALLY || targetType == ActiveSkill.TargetTypes.ALL || targetType == ActiveSkill.TargetTypes.ALL_AND_TILES_EXCEPT_SELF)
        {

            //Can the attack be evaded at all
            if (!skill.Unblockable || !skill.Undodgable)
            {

                int dodgeState = 0;

                if (!skill.Undodgable)
                {
                    // Dodge stays 0 for undodgable skills.
                    dodgeState = GetCurrentBattleStat(UtilityClass.BattleStats.DODGE);
                }
                int blockState = 0;
                SimplePassiveSkill blockE = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SPELLSHIELD);

                // Blocking is possible when the skill is blockable. It is also possible when the
                // skill is unblockable but dodgeable and the defender has SPELLSHIELD.
                bool canBlock = !skill.Unblockable || (!skill.Undodgable && GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SPELLSHIELD) != null);
                if (canBlock )
                {
                    blockState = GetCurrentBattleStat(UtilityClass.BattleStats.BLOCK);
                }
                //Here we only check: either or case
                hitChance = GetHitChance(attacker, attacker.BattleMapTiles, skill, true);
                
                //evasion


                bool dodgeAndBlockInequality = (((dodgeState >= blockState || blockState <= 0)) && !(skill.Undodgable)) || !canBlock;

                    // Chooses the dodge path when the skill is dodgeable and dodge is at least
                    // block, or block is 0 or less, or when blocking is impossible. Otherwise it
                    // chooses the block path. For example, dodge 30 and block 20 go to dodge,
                    // while dodge 20 and block 30 go to block.
                    if (dodgeAndBlockInequality)
                    {                         
                        // A roll above the hit chance misses. With a hit chance of 85, rolls 86 to
                        // 100 miss, which is 15 of the 100 outcomes.
                        if (randomAccuracy > hitChance)
                        {
                            //Here i need to handle for passive ability.

                            SimplePassiveSkill spellLord = attacker.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.DEMONIC_ACCURACY);
                            // The attacker's DEMONIC_ACCURACY passive can turn a dodge back into a
                            // hit, with its Magnitude as the chance, and shows a popup when it
                            // does.
                            if (spellLord != null && UtilityClass.RandomChance(spellLord.Magnitude))
                            {
                                PopupController.setUp(spellLord.GetIcon(), spellLord.GetName());
                                attackResult = AttackResults.HIT;
                            }
                            else
                            {
                                attackResult = AttackResults.DODGE;
                            }
                        } else
                        {
                            // A hit on the dodge path can become a glancing blow through
                            // SUPERIOR_DODGING. The chance is dodge divided by Magnitude, rounded
                            // and capped at 50. Dodge 60 with Magnitude 2 gives 30, and dodge 150
                            // gives 75, which is capped to 50.
                            SimplePassiveSkill superiorDodge = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SUPERIOR_DODGING);
                            if (superiorDodge != null)
                            {
                                int superiorDodgeValue = Mathf.RoundToInt((float)dodgeState / (float)superiorDodge.Magnitude);
                                
                                if (superiorDodgeValue > 50)
                                {
                                    superiorDodgeValue = 50;
                                }

                                if (UtilityClass.RandomChance(superiorDodgeValue))
                                {
                                    //Glancing blow
                                    attackResult = AttackResults.GLANCING_BLOW;
                                }
                            }
                        }
                    } else if (canBlock && randomAccuracy > hitChance)
                    {
                        //Block
                        attackResult = AttackResults.BLOCK;
                    }
                

            }
            //crit only if it's not a block or dodge
            critChance = attacker.GetTotalCritChance(this, skill);
            // Crit is tested only if the result is still HIT, so blocks, dodges and glancing blows
            // never crit.
            if (attackResult == AttackResults.HIT)
            {
                // A strict comparison: a crit chance of 20 crits on rolls 1 to 19.
                if (randomAccuracy < critChance)
                {
                    attackResult = AttackResults.CRIT;
                }
                //some character skills trigger on succseful hit
                if (attacker != null && !BattleManager.AreAllies(attacker, this))
                {



                    //Mark of belpheghor
                    if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.MARK_OF_BELPHEGOR) != null)
                    {
                        // When a non-ally hits a defender carrying MARK_OF_BELPHEGOR, the attacker
                        // receives a fresh one-turn accuracy debuff of 10, created at runtime each
                        // time.
                        StatusEffectBuff autoCreateBuff = ScriptableObject.CreateInstance(typeof(StatusEffectBuff).Name) as StatusEffectBuff;
                        autoCreateBuff.AffectedStat = UtilityClass.BattleStats.ACCURACY;
                        autoCreateBuff.BuffAmount = 10;
                        autoCreateBuff.Debuff = true;
                        autoCreateBuff.Sprite = GlobalVariableTable.GetInstance().DebuffSprite;
                        autoCreateBuff.SetDuration(1);
                        attacker.AddEffects(new List<StatusEffect>() { autoCreateBuff }, false, false);
                    }
                }
            }

        }        

        // Every call is logged with the roll and both chances, including non-enemy target types.
        BattleManager.CombatLog.AddLogAttackResult(this, attackResult, randomAccuracy, hitChance, critChance);

        return attackResult;
    }

    /// <summary>
    /// Returns 0 unless the skill qualifies. Otherwise it sums the crit stat, the skill's own crit
    /// chance and the bonuses below, subtracts the target's crit resist and clamps to 0–100. For
    /// example, 10 + 5 + 30 for sleep − 20 resist gives 25.
    /// </summary>
    public int GetTotalCritChance(BattleCharacter target, ActiveSkill activeSkill)
    {
        bool critRelevantEffect = false;
        List<BaseEffect> baseEffects = activeSkill.GetSkillEffects(this);
        foreach (BaseEffect effect in baseEffects)
        {
            if (effect.IsCritRelevant())
            {
                critRelevantEffect = true;
                break;
            }
        }

        //Spell Savage only works on arcane abilities.

        bool spellSavage = activeSkill.ActiveSkillType == ActiveSkillTypes.ARCANE && GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SPELL_SAVAGE) != null;
        // Crits apply only to PHYSICAL skills, or ARCANE skills when the attacker has SPELL_SAVAGE,
        // and only if at least one of the skill's effects is crit relevant. Otherwise the chance
        // is 0.
        if ((activeSkill.ActiveSkillType == ActiveSkillTypes.PHYSICAL || spellSavage)  && critRelevantEffect)
        {
            int critValue = GetCurrentBattleStat(UtilityClass.BattleStats.CRITCHANCE) + activeSkill.CritChance;

            //cosmic death
            GlobalVariableTable globalvariables = GlobalVariableTable.GetInstance();
            // Checked on the wrapped base character, not through this class's cache. The ratio is
            // current hit points over the target's hit point battle stat. For example, 20 of 100
            // gives 0.2, which is compared with the global threshold.
            if (character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.MERCY_KILL) != null)
            {
                if ((float)target.character.getCurrentHitpoints() / (float)target.GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS) <= globalvariables.MercyKillHealthThreshold)
                {
                    critValue += globalvariables.MercyKillBonusCritChance;
                }
            }
            //Mark of Lilith
            if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.MARK_OF_LILITH) != null)
            {
                
                // With MARK_OF_LILITH on the attacker, each bleeding stack on the target adds 2.
                // Three stacks add 6.
                StatusEffectDot bleedEffect = target.GetStatusEffectDot(StatusEffectDot.DotTypes.BLEEDING);
                if (bleedEffect != null)
                {
                    critValue += 2 * bleedEffect.GetStackAmount();
                }
            }

            // A sleeping target adds 30, and a MARKED target adds 50. The two bonuses stack.
            if (target.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.SLEEP) != null)
            {
                critValue += 30;
            }

            if (target.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.MARKED) != null)
            {
                critValue += 50;
            }

            SimplePassiveSkill simplePassive = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.ACCURATE_AND_DEADLY);
            if (simplePassive != null)
            {
                // Hit chance above 100 turns into crit chance. The excess is divided by Magnitude
                // and floored. A hit chance of 130 with Magnitude 3 gives 10.
                int hitChance = target.GetHitChance(this, BattleMapTiles, activeSkill, false);
                if (hitChance > 100)
                {
                    critValue += Mathf.FloorToInt((float)(hitChance-100) / (float)simplePassive.Magnitude);
                }
            }

            // Resist is subtracted before clamping, so a large resist drives the result to 0
            // rather than negative.
            critValue -= target.GetCurrentBattleStat(UtilityClass.BattleStats.CRIT_RESIST);

            if (critValue > 100)
            {
                critValue = 100;
            }
            else if (critValue < 0)
            {
                critValue = 0;
            }

            return critValue;
        }
        return 0;
    }

    public bool IsCharacterHero()
    {
        // True only for the ADVENTURER character type.
        if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
        {
            return true;
        }
        return false;
    }

    public MoraleAction GetMoraleAction(MoraleAction.MoraleActionTypes moraleActionTypes)
    {
        // Returns the first morale action of that type in list order, or null when there is none.
        return MoraleActionEffects.FirstOrDefault(effect => effect.MoraleActionType == moraleActionTypes);

    }

}
