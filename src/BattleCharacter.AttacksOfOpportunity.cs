/*
 * Handles per-round and per-turn upkeep for a battle character, plus out-of-turn attacks.
 * OnRoundStart resets round flags and status-effect resolution, rotates elemental focus, refills
 * per-round skill charges, picks an envy target and fires round-start passive effects. OnTurnStart
 * resets turn state, resolves start-of-turn effects and, on the character's first turn in the
 * round, clears morale effects, builds revenge stacks, starts living nature and charges stance
 * upkeep. The attack-of-opportunity checks decide whether this character may strike a target and
 * queue it in the battle manager. The friendship and auto-skill attacks share one sequence:
 * animation, facing, attack roll, result handling, then the hit, counter and skill-use callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static BattleManagerV2;
using static StatusEffect;
using static UtilityClass;

public partial class BattleCharacter : MonoBehaviour, IInfoObject, IListener, System.IComparable, IStatObject
{
	/// <summary>
	/// Applies the elemental focus passive. For any animation set except MONSTER, all four focus
	/// effects are removed and exactly one is applied, chosen by the turn timer. MONSTER characters
	/// instead keep all four at once, and any missing one is added.
	/// </summary>
	void UpdateElementalFocusSkillSet(SimplePassiveSkill elementalFocus)
	{
		if (CurrentAnimationSet != (int)AnimationSets.MONSTER)
		{
			BattleManager.SetCameraFollow(transform, false);
			// Clearing all four focuses first means only the newly selected focus and its skills
			// stay active, whichever focus was applied last round.
			RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.FIRE_FOCUS), true);
			RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.EARTH_FOCUS), true);
			RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.ICE_FOCUS), true);
			RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.LIGHTNING_FOCUS), true);
			var skillList = new List<BaseSkill>();
			// The timer modulo 4 gives the choice: 1 is fire, 2 is lightning, 3 is ice and 0 is
			// earth. For example, a timer of 6 gives 2, so lightning is applied.
			int focusSelector = BattleManager.TimeLineUI.TurnTimerInt % 4;
			switch (focusSelector)
			{
				case 1:
					SimpleStatusEffect objF = GameObject.Instantiate(elementalFocus.FireFocusEffect);
					objF.SetSource(this);
					AddEffects(new List<StatusEffect> { objF }, false);
					// MALE animation sets take the first related skill list. Any other set takes
					// the second list and also places a temporary battle map effect with an
					// initial duration of 1.
					if (CurrentAnimationSet == (int)AnimationSets.MALE)
					{
						skillList.AddRange(elementalFocus.FireFocusEffect.RelatedSkills1.Value);
					}
					else
					{
						skillList.AddRange(elementalFocus.FireFocusEffect.RelatedSkills2.Value);
						BattleMapEffect newMapEffectF = elementalFocus.FireFocusEffect.RelatedBattleMapEffect.GetNewInstance() as BattleMapEffect;
						newMapEffectF.Temporary = true;
						newMapEffectF.InitalDuration = 1;
						BattleManager.AddBattleMapEffect(newMapEffectF);
					}

					foreach (BaseSkill skill in skillList)
					{
						AddSkill(skill);
					}
					// The counter skill is replaced with a fresh instance each round, so counters
					// always use the focus chosen for this round.
					CounterSkill = elementalFocus.FireFocusEffect.RelatedSKill.GetNewInstance() as ActiveSkill;
					break;
				case 2:
					SimpleStatusEffect objL = GameObject.Instantiate(elementalFocus.LightningFocusEffect);
					objL.SetSource(this);
					AddEffects(new List<StatusEffect> { objL }, false);
					if (CurrentAnimationSet == (int)AnimationSets.MALE)
					{
						skillList.AddRange(elementalFocus.LightningFocusEffect.RelatedSkills1.Value);
					}
					else
					{
						skillList.AddRange(elementalFocus.LightningFocusEffect.RelatedSkills2.Value);
						BattleMapEffect newMapEffectL = elementalFocus.LightningFocusEffect.RelatedBattleMapEffect.GetNewInstance() as BattleMapEffect;
						newMapEffectL.Temporary = true;
						newMapEffectL.InitalDuration = 1;
						BattleManager.AddBattleMapEffect(newMapEffectL);
					}

					foreach (BaseSkill skill in skillList)
					{
						AddSkill(skill);
					}
					CounterSkill = elementalFocus.LightningFocusEffect.RelatedSKill.GetNewInstance() as ActiveSkill;
					break;
				case 3:
					SimpleStatusEffect objI = GameObject.Instantiate(elementalFocus.IceFocusEffect);
					// Ice and earth focus each spawn a companion status effect. It is linked
					// through RelatedStatusEffectInstance and added together with the focus
					// itself.
					StatusEffect objIS = GameObject.Instantiate(elementalFocus.IceFocusEffect.RelatedStatusEffect);
					objI.RelatedStatusEffectInstance = objIS;
					objI.SetSource(this);
					objIS.SetSource(this);
					AddEffects(new List<StatusEffect> { objI, objIS }, false);
					if (CurrentAnimationSet == (int)AnimationSets.MALE)
					{
						skillList.AddRange(elementalFocus.IceFocusEffect.RelatedSkills1.Value);
					}
					else
					{
						skillList.AddRange(elementalFocus.IceFocusEffect.RelatedSkills2.Value);
						BattleMapEffect newMapEffectI = elementalFocus.IceFocusEffect.RelatedBattleMapEffect.GetNewInstance() as BattleMapEffect;
						newMapEffectI.Temporary = true;
						newMapEffectI.InitalDuration = 1;
						BattleManager.AddBattleMapEffect(newMapEffectI);
					}

					foreach (BaseSkill skill in skillList)
					{
						AddSkill(skill);
					}
					CounterSkill = elementalFocus.IceFocusEffect.RelatedSKill.GetNewInstance() as ActiveSkill;
					break;
				// Earth focus adds no battle map effect on either animation branch, unlike the
				// other three elements.
				case 0:
					SimpleStatusEffect objE = GameObject.Instantiate(elementalFocus.EarthFocusEffect);
					StatusEffect objES = GameObject.Instantiate(elementalFocus.EarthFocusEffect.RelatedStatusEffect);
					objE.RelatedStatusEffectInstance = objES;
					objE.SetSource(this);
					objES.SetSource(this);
					AddEffects(new List<StatusEffect> { objE, objES }, false);
					if (CurrentAnimationSet == (int)AnimationSets.MALE)
					{
						skillList.AddRange(elementalFocus.EarthFocusEffect.RelatedSkills1.Value);
					}
					else
					{
						skillList.AddRange(elementalFocus.EarthFocusEffect.RelatedSkills2.Value);
					}

					foreach (BaseSkill skill in skillList)
					{
						AddSkill(skill);
					}
					CounterSkill = elementalFocus.EarthFocusEffect.RelatedSKill.GetNewInstance() as ActiveSkill;
					break;
			}

		}
		else
		{
			// Each focus is added only when it is not already present, so calling this every round
			// does not stack duplicates. Map effects added here are not temporary, and earth adds
			// none.
			if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.FIRE_FOCUS) == null)
			{
				SimpleStatusEffect obj = GameObject.Instantiate(elementalFocus.FireFocusEffect);
				obj.SetSource(this);
				AddEffects(new List<StatusEffect> { obj }, false);
				BattleMapEffect newMapEffect = elementalFocus.FireFocusEffect.RelatedBattleMapEffect.GetNewInstance() as BattleMapEffect;
				newMapEffect.Temporary = false;
				BattleManager.AddBattleMapEffect(newMapEffect);
			}
			if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.EARTH_FOCUS) == null)
			{
				SimpleStatusEffect obj = GameObject.Instantiate(elementalFocus.EarthFocusEffect);
				StatusEffect objS = GameObject.Instantiate(elementalFocus.EarthFocusEffect.RelatedStatusEffect);
				obj.RelatedStatusEffectInstance = objS;
				obj.SetSource(this);
				objS.SetSource(this);
				AddEffects(new List<StatusEffect> { obj, objS }, false);
			}
			if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.ICE_FOCUS) == null)
			{
				SimpleStatusEffect obj = GameObject.Instantiate(elementalFocus.IceFocusEffect);
				StatusEffect objS = GameObject.Instantiate(elementalFocus.IceFocusEffect.RelatedStatusEffect);
				obj.RelatedStatusEffectInstance = objS;
				obj.SetSource(this);
				objS.SetSource(this);
				AddEffects(new List<StatusEffect> { obj, objS }, false);
				BattleMapEffect newMapEffect = elementalFocus.IceFocusEffect.RelatedBattleMapEffect.GetNewInstance() as BattleMapEffect;
				newMapEffect.Temporary = false;
				BattleManager.AddBattleMapEffect(newMapEffect);
			}
			if (GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.LIGHTNING_FOCUS) == null)
			{
				SimpleStatusEffect obj = GameObject.Instantiate(elementalFocus.LightningFocusEffect);
				obj.SetSource(this);
				AddEffects(new List<StatusEffect> { obj }, false);
				BattleMapEffect newMapEffect = elementalFocus.LightningFocusEffect.RelatedBattleMapEffect.GetNewInstance() as BattleMapEffect;
				newMapEffect.Temporary = false;
				BattleManager.AddBattleMapEffect(newMapEffect);
			}
		}
	}

	/// <summary>
	/// Called at the start of each round to reset round-scoped state. The elemental focus update
	/// runs before the skill loop below.
	/// </summary>
	public void OnRoundStart()
	{
		Relevant = true;
		AlreadyDelayedThisTurn = false;
		InitiativePenalty = false;
		ResetCounterAmount();
		FirstTurnInRound = true;
		// Clearing this flag lets each status effect resolve again in the new round.
		foreach (StatusEffect effect in StatusEffects)
		{
			effect.AlreadyResolvedThisRound = false;
		}
		SimplePassiveSkill elementalFocus = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.ELEMENTAL_FOCUS); ;
		if (elementalFocus != null)
		{
			UpdateElementalFocusSkillSet(elementalFocus);
		}
		foreach (PassiveStatusEffectTrigger passiveTrigger in GetPassiveStatusEffectTriggerCounters())
		{
			if (passiveTrigger.ResetType == PassiveStatusEffectTrigger.ResetTypes.RESET_ONROUND_START)
			{
				passiveTrigger.ResetCounter();
			}
		}
		// Active skills limited PER_ROUND get their charges refilled. Simple passives of type
		// ENVIOUS or ON_ROUND_START_EFFECT act here, and other types are ignored.
		foreach (BaseSkill skill in TotalSkills)
		{
			if (!skill.IsPassive())
			{
				// The cast relies on every non-passive skill being an ActiveSkill, and every
				// limited one an ActiveSkillLimited.
				ActiveSkill activeSkill = skill as ActiveSkill;
				if (activeSkill.LimitedUses())
				{
					ActiveSkillLimited limitedSkill = activeSkill as ActiveSkillLimited;
					if (limitedSkill.LimitedType == ActiveSkillLimited.LimitedTypes.PER_ROUND)
					{
						limitedSkill.InitCharges(character);
					}
				}
			}
			else
			{
				PassiveSkill passiveSkill = skill as PassiveSkill;
				if (passiveSkill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE)
				{
					SimplePassiveSkill simpleSkill = passiveSkill as SimplePassiveSkill;
					switch (simpleSkill.SimplePassiveType)
					{
						case SimplePassiveSkill.SimplePassiveTypes.ENVIOUS:
							var enemies = BattleManager.GetEnemies(this);
							// Enemies tagged as objects cannot be envied. If none remain, the
							// previous envy target is kept.
							enemies.RemoveAll(enemy => enemy.GetBaseCharacter().HasTag(BaseCharacter.Tags.OBJECT));
							if (enemies.Count > 0)
							{
								// Random.Range with integer bounds excludes the upper bound, so
								// the index is always valid. For example, with 3 enemies it picks
								// 0, 1 or 2.
								ChangeEnvyTarget(enemies[Random.Range(0, enemies.Count)], simpleSkill);
							}
							break;
						case SimplePassiveSkill.SimplePassiveTypes.ON_ROUND_START_EFFECT:
							foreach (BaseEffect baseEffect in simpleSkill.RelatedBaseEffects.Value)
							{
								// Each related effect is triggered with this character as the
								// source on its own tiles, as an automatic HIT.
								baseEffect.TriggerEffect(this, BattleMapTiles, AttackResults.HIT, false);
							}
							break;
					}
				}
			}
		}
		HasDealtDamageThisRound = false;
		AlreadyUsedItemThisRound = false;

		ShowAllStatusEffectInfos();
	}

	/// <summary>
	/// Moves the envy mark to a new target. Nothing happens when the same target is picked again,
	/// so the effect is not reapplied. The old target loses TARGET_OF_ENVY, and the new one
	/// receives the skill's related effect on its tiles.
	/// </summary>
	void ChangeEnvyTarget(BattleCharacter battleCharacter, SimplePassiveSkill envySkill)
	{
		if (EnvyTarget != battleCharacter)
		{
			if (EnvyTarget != null)
			{
				EnvyTarget.RemoveStatusEffect(EnvyTarget.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.TARGET_OF_ENVY), true);
				EnvyTarget.ShowAllStatusEffectInfos();
			}
			EnvyTarget = battleCharacter;
			envySkill.RelatedBaseEffect.TriggerEffect(this, EnvyTarget.BattleMapTiles, AttackResults.HIT, false);
			EnvyTarget.ShowAllStatusEffectInfos();
		}
		
	}

	/// <summary>
	/// Iterates over a copy because each removal may change MoraleActionEffects, and a List cannot
	/// be changed while it is being enumerated.
	/// </summary>
	void RemoveAllMoraleStatusEffects()
	{
		List<MoraleAction> activeActions = new List<MoraleAction>();
		activeActions.AddRange(MoraleActionEffects);
		foreach (MoraleAction action in activeActions)
		{
			RemoveStatusEffect(action, true);
		}
	}

	/// <summary>
	/// Runs when this character's turn begins. sameTurn is true when the same turn resumes, and
	/// then only the act check and the AI restart run, with no effect resolution or resets.
	/// </summary>
	public void OnTurnStart(bool sameTurn)
	{
		if (sameTurn)
		{
			if (!CanAct())
			{
				AlreadyDelayedThisTurn = true;
				// EndTurn is requested, but execution continues to the AI restart and return
				// below.
				BattleManager.EndTurn(false, true);
			}
			if (EnemyAI != null)
			{
				BattleManager.StartCoroutine(EnemyAI.CheckCurrentState());
			}

			return;
		}
		HasDealtDamageThisTurn = false;
		// Per-turn action flags and damage tracking are reset only for a genuinely new turn.
		ResetAllActionUsed();
		if (EnemyAI != null)
		{
			BattleManager.StartCoroutine(EnemyAI.CheckCurrentState());
		}
		// Start-of-turn effects are skipped when HasAlreadyDelayed reports true, so a delayed turn
		// does not resolve them twice.
		if (!HasAlreadyDelayed())
		{
			ResolveTurnEffects(EffectReductionTypes.START_OF_TURN);
		}
		if (!CanAct())
		{
			AlreadyDelayedThisTurn = true;
			// The method does not return after ending the turn, so first-turn upkeep below still
			// runs for a character that cannot act.
			BattleManager.EndTurn(false, true);
		}
		if (FirstTurnInRound)
		{
			// A dead character returns here, skipping morale cleanup, stance upkeep and the info
			// refresh at the end.
			if (Dead)
			{
				return;
			}
			RemoveAllMoraleStatusEffects();
			FirstTurnInRound = false;
			ResolveOutActions();
			if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.REVENGE) != null)
			{
				// The float cast avoids integer division. Stacks are floor((0.5 - ratio) / 0.1):
				// at 15 of 100 HP, (0.5 - 0.15) / 0.1 = 3.5 gives 3 stacks. At 45 of 100 it gives
				// 0, so no effect is added.
				float percentage = (float)GetCurrentHitPoints() / GetCurrentBattleStat(BattleStats.HITPOINTS);
				if (percentage < 0.5f)
				{
					int stackBuilt = Mathf.FloorToInt((0.5f - percentage) / 0.1f);
					if (stackBuilt > 0)
					{
						SimpleStatusEffect damageBonus = GameObject.Instantiate(GlobalVariableTable.GetInstance().DamageStackStatusEffect);
						damageBonus.SetStackAmount(stackBuilt);
						damageBonus.SetDuration(0);
						AddEffects(new List<StatusEffect> { damageBonus }, false);
					}
				}
			}
			SimplePassiveSkill livingNature = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.LIVING_NATURE);
			if (livingNature != null)
			{
				// The animation timer is extended before the coroutine starts so that the living
				// nature sequence has time to play.
				BattleManager.ExtendAnimationTimer(0.2f);
				BattleManager.StartCoroutine(TriggerLivingNature(livingNature));
			}

			if (IsCharacterHero())
			{
				// Works on a copy because deactivating a stance can alter ActiveStances. Stances
				// are paid in list order. One that cannot be afforded is dropped, while later,
				// cheaper stances may still be paid.
				List<ActiveSkillStance> stanceTemp = new List<ActiveSkillStance>();
				stanceTemp.AddRange(ActiveStances);
				foreach (ActiveSkillStance stance in stanceTemp)
				{
					if (GetCurrentMana() >= stance.GetMaintanceCost(character))
					{
						ReduceMana(stance.GetMaintanceCost(character));
					}
					else
					{
						stance.DeactivateStance(this);
					}
				}
			}
		}
		// The influence range and the status, morale and voice displays are refreshed after all
		// upkeep above has run.
		SetCurrentInfluenceRange();
		ShowAllStatusEffectInfos();
		ShowMoraleChanges();
		BattleManager.StartCoroutine(SpeakLine());
	}


	/// <summary>
	/// Only heroes spend mana, and calls for other characters have no effect.
	/// </summary>
	public void ReduceMana(int amount)
	{
		if (IsCharacterHero())
		{
			(character as Character).DecreaseMana(amount);
			if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.OVERFLOWING_MAGIC) != null)
			{
				BattleStatValueCacheStruct magicalDamageCache = BattleStatValueCaches.GetValueOrDefault(BattleStats.MAGICAL_DAMAGE);
				if (magicalDamageCache != null)
				{
					// With OVERFLOWING_MAGIC, the cached magical damage is marked invalid, so the
					// next read is recomputed after the mana change.
					magicalDamageCache.Valid = false;
				}
			}
		}
	}

	/// <summary>
	/// Returns 0 when there is no attack-of-opportunity skill. Otherwise it returns the target's
	/// hit chance against this character using that skill, from this character's tiles.
	/// </summary>
	public int GetAttackOfOpportunityHitChance(BattleCharacter target)
	{
		if (AttackOfOpportunitySkill == null)
		{
			return 0;
		}
		return target.GetHitChance(this, BattleMapTiles, AttackOfOpportunitySkill, false);
	}


	/// <summary>
	/// Adds this character to the battle manager's list at most once, even if several movements
	/// trigger the check.
	/// </summary>
	public void CheckAttackOfOpportunity(BattleCharacter target)
	{
		if (CanUseAttackOfOpportunityAgainstTarget(target))
		{
			if (!BattleManager.BattleCharactersAttackOfOpportunity.Contains(this))
			{
				BattleManager.BattleCharactersAttackOfOpportunity.Add(this);
			}
		}
	}

	/// <summary>
	/// The full check: a skill must exist, the target must lack STRIDER, and this character must be
	/// able to act. The target's first tile must lie in the skill's target area and be selectable
	/// with the skill's tag restrictions.
	/// </summary>
	public bool CanUseAttackOfOpportunityAgainstTarget(BattleCharacter battleCharacterTarget)
	{
		if (AttackOfOpportunitySkill != null)
		{
			if (battleCharacterTarget.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.STRIDER) == null)
			{
				if (CanAct())
				{
					if (IsTileAffected(this, AttackOfOpportunitySkill.GetTargetInformations(this), battleCharacterTarget.BattleMapTiles[0], AttackOfOpportunitySkill.TagRestrictions))
					{
						if (battleCharacterTarget.BattleMapTiles[0].CanBeSelected(this, AttackOfOpportunitySkill.GetTargetInformations(this), AttackOfOpportunitySkill.TagRestrictions, BattleMapTiles))
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// A lighter variant that skips the tile geometry. A hidden target needs CAN_TARGET_HIDDEN, and
	/// being charmed by the target itself blocks the attack.
	/// </summary>
	public bool CanUseAttackOfOpportunityAgainstTargetSimple(BattleCharacter battleCharacterTarget)
	{
		if (AttackOfOpportunitySkill != null)
		{
			if (battleCharacterTarget.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.STRIDER) == null)
			{
				if (CanAct())
				{
					if (battleCharacterTarget.GetHiddenEffect() == null || GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CAN_TARGET_HIDDEN) != null)
					{
						SimpleStatusEffect charm = GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CHARMED);
						if(charm == null || charm.GetSource() != battleCharacterTarget)
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	public bool WouldTriggerAttackOfOpportunity()
	{
		// True as soon as any surrounding enemy passes the full check against this character. An
		// empty list gives false.
		List<BattleCharacter> affectedSurroundingEnemies = GetSurroundingEnemies(true, BattleMapTiles);
		foreach (BattleCharacter enemy in affectedSurroundingEnemies)
		{
			if (enemy.CanUseAttackOfOpportunityAgainstTarget(this))
			{
				return true;
			}
		}
		return false;
	}

	public void TriggerCounter(BattleCharacter aggressor, AttackResults attackResult)
	{
		// The counter is handed to the battle manager as a queue entry rather than executed here.
		BattleManager.AddCounter(this, aggressor, attackResult);
	}

	public int GetCounterAmount()
	{
		return CounterAmount;
	}

	/// <summary>
	/// Performs the chain attack with the friendship skill. roll and chance are only written to the
	/// combat log.
	/// </summary>
	public void ExecuteFriendshipAttack(BattleCharacter target, BattleCharacter initiator, int roll, int chance)
	{
		// The hidden state is captured before the attack, so OnUseSkill sees whether this
		// character was hidden when it struck.
		StatusEffect target_hidden = GetHiddenEffect();
		BattleManager.CombatLog.AddLogChainAttack(this, roll, chance);
		PopupController.setUp(null, PopupController.ChainAttack.GetLocalizedString());
		GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
		if (FriendShipSkill.AnimationType == ActiveSkill.AnimationTypes.CASTING_HOSTILE)
		{
			CharacterAnimator.Play(AnimationCastingHostile);
		}
		else if (FriendShipSkill.AnimationType == ActiveSkill.AnimationTypes.CASTING_FRIENDLY)
		{
			CharacterAnimator.Play(AnimationCastingFriendly);
		}
		else
		{
			CharacterAnimator.Play(AnimationAttack);
		}
		BattleManager.ExtendAnimationTimer(1f);

		// Faces left if the target's x is smaller and right if it is larger. In the same column, a
		// smaller target y means left and anything else means right.
		if (target.BattleMapTiles[0].Location.x < BattleMapTiles[0].Location.x)
		{
			ChangeDirection(Directions.LEFT);
		}
		else if (target.BattleMapTiles[0].Location.x > BattleMapTiles[0].Location.x)
		{
			ChangeDirection(Directions.RIGHT);
		}
		else if (target.BattleMapTiles[0].Location.x == BattleMapTiles[0].Location.x)
		{
			if (target.BattleMapTiles[0].Location.y < BattleMapTiles[0].Location.y)
			{
				ChangeDirection(Directions.LEFT);
			}
			else
			{
				ChangeDirection(Directions.RIGHT);
			}
		}
		if (CurrentDirection == Directions.LEFT)
		{
			// A punch tween nudges the sprite one unit toward the facing direction over 0.5
			// seconds and back.
			LeanTween.moveLocal(gameObject, transform.localPosition + Vector3.left, 0.5f).setEasePunch();
		}
		else if (CurrentDirection == Directions.RIGHT)
		{
			LeanTween.moveLocal(gameObject, transform.localPosition + Vector3.right, 0.5f).setEasePunch();
		}
		// CRIT, HIT and GLANCING_BLOW apply the skill effects and visuals. DODGE and BLOCK are
		// delegated to the target, and other results do nothing in this switch.
		AttackResults effectResult = target.GetAttackResult(this, FriendShipSkill);
		switch (effectResult)
		{

			case (AttackResults.CRIT):
			case (AttackResults.HIT):
			case (AttackResults.GLANCING_BLOW):
				foreach (BaseEffect baseEffect in FriendShipSkill.GetSkillEffects(this))
				{
					baseEffect.TriggerEffect(this, target.BattleMapTiles, effectResult, false);
				}
				if (FriendShipSkill.CastEffect != null)
				{
					ParticleEffectScript freeCast = FriendShipSkill.GetFreeCastObject(BattleManager.EffectsPool);
					freeCast.transform.position = target.transform.position;
					freeCast.transform.localScale = target.transform.localScale;
					if (CurrentDirection == Directions.LEFT)
					{
						// When facing left, the effect is mirrored by rotating 180 degrees around
						// y, and its z rotation is kept.
						freeCast.transform.eulerAngles = new Vector3(0, 180, freeCast.transform.eulerAngles.z);
					}
					freeCast.Caster = this;

					freeCast.SetGlobalSoundManager(BattleManager.GlobalSoundManager);
					freeCast.gameObject.SetActive(true);
				}
				BattleManager.StartCoroutine(target.PlayParticleEffect(ParticleEffects.PHYSICAL_HIT, effectResult));
				EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, null);
				break;
			case (AttackResults.DODGE):
				target.Dodge(this);
				break;
			case (AttackResults.BLOCK):
				target.Block(this, FriendShipSkill);
				break;
		}
		if (AppearanceManager != null)
		{
			AppearanceManager.ChangeFaceState(UtilityClass.FaceStates.ATTACK);
		}
		// These callbacks run for every result, including dodge and block, so counters can follow
		// a missed chain attack.
		target.OnHit(this, FriendShipSkill, effectResult);
		target.CheckCounter(this, effectResult, FriendShipSkill);
		target.CheckScaredOfFire(FriendShipSkill);
		OnUseSkill(FriendShipSkill, target_hidden);
		if (initiator != null)
		{
			if (initiator != this)
			{
				if (initiator.IsCharacterHero())
				{
					// A combo with another hero as initiator adds the configured relationship
					// change between the two. The change is shown on both characters' floating
					// bars.
					RelationShip newRelationship = UtilityClass.GetOrCreateRelationship(initiator.GetBaseCharacter() as Character, character as Character, GlobalDatabase);
					RelationShipChange change = newRelationship.AddRelationshipChange(globalVariableTable.ComboRelationshipChange, EventManager);
					FloatingBarsUI.OnRelationshipChange(change);
					initiator.FloatingBarsUI.OnRelationshipChange(change);
				}
			}
		}
	}

	public BattleCharacter GetBattleCharacterForUI()
	{
		return this;
	}

	/// <summary>
	/// Friendship applies when this character is hidden without SHADOW_WALK. Counter applies when
	/// the target can counter this character. reason is set to match the combination and left
	/// untouched when neither applies, in which case false is returned.
	/// </summary>
	public bool ShouldWarnOfChainAttack(BattleCharacter target, ref int reason)
	{
		bool TriggerFriendship = (GetHiddenEffect() != null && GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.SHADOW_WALK) == null);
		bool TriggerCounter = target.CanCounter(this);
		if (TriggerFriendship && !TriggerCounter)
		{
			reason = (int)NPC_Voice_UI.OnActionTakenTypes.FRIENDSHIP;
		}
		else if (!TriggerFriendship && TriggerCounter)
		{
			reason = (int)NPC_Voice_UI.OnActionTakenTypes.COUNTER;
		}
		else if (TriggerFriendship && TriggerCounter)
		{
			reason = (int)NPC_Voice_UI.OnActionTakenTypes.FRIENDSHIP_COUNTER;
		}
		return (TriggerFriendship || TriggerCounter);
	}

	/// <summary>
	/// The summoner is stored even when null. For a non-null summoner, its simple passives are
	/// scanned: SUMMON_ADDITIONAL_SKILLS adds the skills listed for this character's ID, and
	/// ANIMAL_TRUST grants player control.
	/// </summary>
	public void SetSummoner(BattleCharacter battleCharacter)
	{
		Summoner = battleCharacter;
		if (battleCharacter != null)
		{
			bool InitialSummon = false;
			foreach(BaseSkill baseSkill in battleCharacter.GetTotalSkills())
			{
				if (baseSkill.IsPassive())
				{
					PassiveSkill passiveSkill = baseSkill as PassiveSkill;
					if(passiveSkill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE)
					{
						SimplePassiveSkill simpleSkill = passiveSkill as SimplePassiveSkill;
						switch (simpleSkill.SimplePassiveType)
						{
							case SimplePassiveSkill.SimplePassiveTypes.SUMMON_ADDITIONAL_SKILLS:
								// Picks the first entry whose character ID matches this summon, or
								// null if there is none.
								SimplePassiveSkill.SummonAdditionalSkillsStruct skillsToAdd = simpleSkill.SummonAdditionalSkills.Value.FirstOrDefault(summon => summon.BaseNonPlayableCharacter.GetID() == character.GetID());
								if (skillsToAdd != null)
								{
									InitialSummon = true;
									foreach (BaseSkill addSkill in skillsToAdd.AdditionalSkills)
									{
										BaseSkill newSkill = addSkill.GetNewInstance() as BaseSkill; //Zwingend als Instatnce hier !!!
										AddSkill(newSkill);
										// The same new instance goes to both the battle character
										// and its base character.
										character.AddSkill(newSkill);
									}
								}
								break;
							case SimplePassiveSkill.SimplePassiveTypes.ANIMAL_TRUST:
								PlayerControl = true;
								break;
						}
					}
				}
			}
			if (InitialSummon)
			{
				// After skills are added, caches are invalidated and current HP is set to the
				// recomputed maximum, so the summon starts at full hit points including the new
				// skills.
				InvalidCaches();
				character.setCurrentHitpoints(GetCurrentBattleStat(BattleStats.HITPOINTS));
			}
		}
	}

	public BattleCharacter GetSummoner()
	{
		return Summoner;
	}

	/// <summary>
	/// Runs an automatic attack with the given skill. It follows the friendship attack sequence but
	/// shows the skill's name and does not log a chain attack, check fear of fire or change
	/// relationships.
	/// </summary>
	public void ExecuteAutoSkillAttack(BattleCharacter target, BattleCharacter initiator, ActiveSkill activeSkill)
	{

		PopupController.setUp(null, activeSkill.GetName());

		GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
		CurrentSkillToExecute = activeSkill;
		if (activeSkill.AnimationType == ActiveSkill.AnimationTypes.CASTING_HOSTILE)
		{
			CharacterAnimator.Play(AnimationCastingHostile);
		}
		else if (activeSkill.AnimationType == ActiveSkill.AnimationTypes.CASTING_FRIENDLY)
		{
			CharacterAnimator.Play(AnimationCastingFriendly);
		}
		else
		{
			CharacterAnimator.Play(AnimationAttack);
		}
		// Captured before the attack roll, so OnUseSkill receives the hidden state from before the
		// strike.
		StatusEffect target_hidden = GetHiddenEffect();

		BattleManager.ExtendAnimationTimer(1f);

		if (target.BattleMapTiles[0].Location.x < BattleMapTiles[0].Location.x)
		{
			ChangeDirection(Directions.LEFT);
		}
		else if (target.BattleMapTiles[0].Location.x > BattleMapTiles[0].Location.x)
		{
			ChangeDirection(Directions.RIGHT);
		}
		else if (target.BattleMapTiles[0].Location.x == BattleMapTiles[0].Location.x)
		{
			if (target.BattleMapTiles[0].Location.y < BattleMapTiles[0].Location.y)
			{
				ChangeDirection(Directions.LEFT);
			}
			else
			{
				ChangeDirection(Directions.RIGHT);
			}
		}

		if (CurrentDirection == Directions.LEFT)
		{
			LeanTween.moveLocal(gameObject, transform.localPosition + Vector3.left, 0.5f).setEasePunch();
		}
		else if (CurrentDirection == Directions.RIGHT)
		{
			LeanTween.moveLocal(gameObject, transform.localPosition + Vector3.right, 0.5f).setEasePunch();
		}
		// The outcome is rolled by the target against this skill, and the switch below handles
		// each result like the friendship attack.
		AttackResults effectResult = target.GetAttackResult(this, activeSkill);
		switch (effectResult)
		{

			case (AttackResults.CRIT):
			case (AttackResults.HIT):
			case (AttackResults.GLANCING_BLOW):
				foreach (BaseEffect baseEffect in activeSkill.GetSkillEffects(this))
				{
					baseEffect.TriggerEffect(this, target.BattleMapTiles, effectResult, false);
				}
				if (activeSkill.CastEffect != null)
				{
					ParticleEffectScript freeCast = activeSkill.GetFreeCastObject(BattleManager.EffectsPool);
					freeCast.transform.position = target.transform.position;
					freeCast.transform.localScale = target.transform.localScale;
					if (CurrentDirection == Directions.LEFT)
					{
						freeCast.transform.eulerAngles = new Vector3(0, 180, freeCast.transform.eulerAngles.z);
					}
					freeCast.Caster = this;
					freeCast.SetGlobalSoundManager(BattleManager.GlobalSoundManager);
					freeCast.gameObject.SetActive(true);
				}
				BattleManager.StartCoroutine(target.PlayParticleEffect(ParticleEffects.PHYSICAL_HIT, effectResult));
				EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, null);
				break;
			case (AttackResults.DODGE):
				target.Dodge(this);
				break;
			case (AttackResults.BLOCK):
				target.Block(this, activeSkill);
				break;
		}
		if (AppearanceManager != null)
		{
			AppearanceManager.ChangeFaceState(UtilityClass.FaceStates.ATTACK);
		}
		// The hit and counter callbacks run regardless of the result, so a dodged or blocked
		// automatic attack can still provoke a counter.
		target.OnHit(this, activeSkill, effectResult);
		target.CheckCounter(this, effectResult, activeSkill);
		OnUseSkill(activeSkill, target_hidden);
	}

}
