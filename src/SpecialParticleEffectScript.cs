/*
 * Plays one of several scripted battle effects, chosen by SpecialParticleType, on top of the base
 * particle effect. CustomOnEnable does the setup. Without a Caster it hides the object. Otherwise
 * it shows the matching child objects, queues a changed copy of the caster's skill, or rolls
 * attack results ahead of time into TargetInformations. CustomUpdate then plays those stored
 * results back one step at a time, using InnerTimer, Counter and LastLightningPosition. It depends
 * on CustomOnEnable having filled those fields first. The stored results are also added to the
 * caster's hit, crit and glancing-blow tile lists, so the visuals and those lists agree.
 */
using MyBox;
using System.Collections.Generic;
using UnityEngine;

public class SpecialParticleEffectScript : ParticleEffectScript
{

    /// <summary>
    /// Selects the branch taken in CustomOnEnable and CustomUpdate; only HELL_SEEKERS and the three
    /// chain lightning values have per-frame work in CustomUpdate.
    /// </summary>
    public enum SpecialParticleTypes
    {
        WEAPON_IGNITION,
        CHAIN_LIGHTNING,
        MULTISTRIKE,
        ANACONDA_IMPACT,
        HELL_SEEKERS,
        DARK_SLASHES,
        CHAIN_LIGHTNING_ARROW,
        GREATER_CHAIN_LIGHTNING
    }

    public SpecialParticleTypes SpecialParticleType;

    /// <summary>
    /// MyBox's ConditionalField shows this field in the inspector only while SpecialParticleType
    /// equals one of the listed values; the false argument keeps the match non-inverted.
    /// </summary>
    [ConditionalField(nameof(SpecialParticleType), false, SpecialParticleTypes.WEAPON_IGNITION)]
    public GameObject FireExplosion;

    [ConditionalField(nameof(SpecialParticleType), false, SpecialParticleTypes.WEAPON_IGNITION)]
    public GameObject IceExplosion;

    [ConditionalField(nameof(SpecialParticleType), false, SpecialParticleTypes.WEAPON_IGNITION)]
    public GameObject LightningExplosion;

    [ConditionalField(nameof(SpecialParticleType), false, SpecialParticleTypes.WEAPON_IGNITION)]
    public GameObject EarthExplosion;

    [ConditionalField(nameof(SpecialParticleType), false, SpecialParticleTypes.DARK_SLASHES)]
    public GameObject Direction01Effect;

    [ConditionalField(nameof(SpecialParticleType), false, SpecialParticleTypes.DARK_SLASHES)]
    public GameObject Direction02Effect;

    /// <summary>
    /// CustomUpdate indexes impacts and trails with the same Counter, and the trail count caps how
    /// many chain links are drawn.
    /// </summary>
    [ConditionalField(nameof(SpecialParticleType), false, SpecialParticleTypes.CHAIN_LIGHTNING, SpecialParticleTypes.GREATER_CHAIN_LIGHTNING)]
    public CollectionWrapper<GameObject> LightningImpacts;

    [ConditionalField(nameof(SpecialParticleType), false, SpecialParticleTypes.CHAIN_LIGHTNING, SpecialParticleTypes.GREATER_CHAIN_LIGHTNING)]
    public CollectionWrapper<ParticleSystem> LightningTrails;


    /// <summary>
    /// Seekers and impacts are indexed in parallel by Counter, and the seeker count caps how many
    /// shots are launched.
    /// </summary>
    [ConditionalField(nameof(SpecialParticleType), false, SpecialParticleTypes.HELL_SEEKERS)]
    public CollectionWrapper<GameObject> SeekerObjects;

    [ConditionalField(nameof(SpecialParticleType), false, SpecialParticleTypes.HELL_SEEKERS)]
    public CollectionWrapper<GameObject> Impacts;

    [ConditionalField(nameof(SpecialParticleType), false, SpecialParticleTypes.HELL_SEEKERS)]
    public AudioClip SecondaryAudioClip;

    [ConditionalField(nameof(SpecialParticleType), false, SpecialParticleTypes.HELL_SEEKERS)]
    public AudioClip TertiaryAudioClip;

    /// <summary>
    /// Number of random target rolls made for HELL_SEEKERS; each roll may pick a character that was
    /// already picked.
    /// </summary>
    [ConditionalField(nameof(SpecialParticleType), false, SpecialParticleTypes.HELL_SEEKERS)]
    public int BulletAmount;
    /// <summary>
    /// Index of the next TargetInformations entry for CustomUpdate to play; reset to 0 in
    /// CustomOnEnable.
    /// </summary>
    private int Counter = 0;
    /// <summary>
    /// Start point of the next lightning bolt; each bolt drawn moves it to that bolt's target.
    /// </summary>
    private Vector3 LastLightningPosition;

    /// <summary>
    /// Pairs a target with its pre-rolled result, so playback shows the same outcome that was
    /// recorded for it.
    /// </summary>
    private struct TargetInformation
    {
        public BattleCharacter Target;
        public BattleCharacter.AttackResults AttackResult;
    }

    /// <summary>
    /// Ordered playback queue; entry n is shown at step n of CustomUpdate.
    /// </summary>
    private List<TargetInformation> TargetInformations = new List<TargetInformation>();

    public override void CustomOnEnable()
    {
        // A missing Caster skips all setup and hides the effect instead.
        if (Caster != null)
        {
            switch (SpecialParticleType)
            {
                case SpecialParticleTypes.DARK_SLASHES:
                    Direction01Effect.SetActive(false);
                    Direction02Effect.SetActive(false);

                    // Only the first targeted tile sets the orientation: rotation 0 or 2 shows
                    // Direction01Effect, any other value shows Direction02Effect, and with no
                    // targeted tile both stay hidden.
                    if (Caster.CurrentTargets.TargetedTile.Count > 0)
                    {
                        int Rotation = UtilityClass.GetRotationBetweenTwoTargets(Caster.BattleMapTiles, Caster.CurrentTargets.TargetedTile[0]);
                        if (Rotation == 0 || Rotation == 2)
                        {
                            Direction01Effect.SetActive(true);
                        }
                        else
                        {
                            Direction02Effect.SetActive(true);
                        }
                    }
                    break;
                case SpecialParticleTypes.WEAPON_IGNITION:
                    // All four are hidden first, so only enchantments on the caster right now are
                    // shown; several can be active together, and other enchantment types show
                    // none.
                    FireExplosion.SetActive(false);
                    IceExplosion.SetActive(false);
                    LightningExplosion.SetActive(false);
                    EarthExplosion.SetActive(false);

                    foreach (StatusEffectEnchantment Enchantment in Caster.GetStatusEffectEnchantments())
                    {
                        switch (Enchantment.EnchantmentType)
                        {
                            case UtilityClass.EnchantmentTypes.AIR:
                                LightningExplosion.SetActive(true);
                                break;
                            case UtilityClass.EnchantmentTypes.FIRE:
                                FireExplosion.SetActive(true);
                                break;
                            case UtilityClass.EnchantmentTypes.FROST:
                                IceExplosion.SetActive(true);
                                break;
                            case UtilityClass.EnchantmentTypes.EARTH:
                                EarthExplosion.SetActive(true);
                                break;
                        }
                    }
                    break;
                case SpecialParticleTypes.MULTISTRIKE:
                    // The caster's current skill is replaced by a fresh instance with no cooldown,
                    // the ATTACK animation and no cast effect. The skill is then repeated after
                    // 0.2 if it can be used. The replacement stays on the caster afterwards.
                    ActiveSkill TemporarySkillRef = Caster.CurrentSkillToExecute.GetNewInstance() as ActiveSkill;
                    TemporarySkillRef.RunningCoolDown = 0;
                    TemporarySkillRef.AnimationType = ActiveSkill.AnimationTypes.ATTACK;
                    TemporarySkillRef.CastEffectOnCaster = null;
                    Caster.CurrentSkillToExecute = TemporarySkillRef;

                    if (Caster.CurrentSkillToExecute.CanBeUsed(Caster))
                    {
                        Caster.RepeatSkill(0.2f);
                    }
                    break;
                case SpecialParticleTypes.CHAIN_LIGHTNING_ARROW:
                case SpecialParticleTypes.CHAIN_LIGHTNING:
                case SpecialParticleTypes.GREATER_CHAIN_LIGHTNING:
                    // The arrow variant starts its first bolt at the effect's own position; the
                    // other two start at the caster.
                    if (SpecialParticleType == SpecialParticleTypes.CHAIN_LIGHTNING_ARROW)
                    {
                        LastLightningPosition = transform.position;
                    }
                    else
                    {
                        LastLightningPosition = Caster.transform.position;
                    }

                    // Counter is reset and every impact and trail hidden, so a re-enabled effect
                    // replays from the start.
                    Counter = 0;
                    foreach (GameObject Impact in LightningImpacts.Value)
                    {
                        Impact.SetActive(false);
                    }

                    foreach (ParticleSystem Tail in LightningTrails.Value)
                    {
                        Tail.gameObject.SetActive(false);
                    }
                    // Characters already jumped to are kept here and skipped as chain candidates.
                    List<BattleCharacter> BattleCharactersHit = new List<BattleCharacter>();
                    BattleCharacter LastBattleCharacterHit = null;
                    // ChainAmount starts at 1 and the loop runs while it is below the limit, so a
                    // limit of 3 allows at most 2 jumps after the initial target (ChainAmount 1 to
                    // 2 to 3), giving up to 3 queued entries.
                    int ChainAmount = 1; //We want to chain at least 2

                    TargetInformations.Clear();

                    //Determine initial hit and crit targets
                    if (Caster.GetAllCurrentTargets().Count > 0)
                    {
                        // The initial target's result is not rolled again. It is looked up in the
                        // caster's existing result lists, in the order hit, crit, glancing blow,
                        // dodge, block. It falls back to HIT if the target is in none of them.
                        BattleCharacter InitialHit = Caster.GetAllCurrentTargets()[0].GetBattleCharacter();
                        BattleCharacter.AttackResults Result = BattleCharacter.AttackResults.HIT;

                        //What type of hit has the chain in its initial hit
                        if (Caster.CurrentTargets.TargetsHit != null && Caster.CurrentTargets.TargetsHit.Contains(Caster.GetAllCurrentTargets()[0]))
                        {
                            Result = BattleCharacter.AttackResults.HIT;
                        }
                        else if (Caster.CurrentTargets.TargetsCrit != null && Caster.CurrentTargets.TargetsCrit.Contains(Caster.GetAllCurrentTargets()[0]))
                        {
                            Result = BattleCharacter.AttackResults.CRIT;
                        }
                        else if (Caster.CurrentTargets.TargetsGlancingBlow != null && Caster.CurrentTargets.TargetsGlancingBlow.Contains(Caster.GetAllCurrentTargets()[0]))
                        {
                            Result = BattleCharacter.AttackResults.GLANCING_BLOW;
                        }
                        else if (Caster.CurrentTargets.TargetsDodge.Contains(Caster.GetAllCurrentTargets()[0]))
                        {
                            Result = BattleCharacter.AttackResults.DODGE;
                        }
                        else if (Caster.CurrentTargets.TargetsBlock.Contains(Caster.GetAllCurrentTargets()[0]))
                        {
                            Result = BattleCharacter.AttackResults.BLOCK;
                        }
                        // Only crit, hit and glancing blow make the initial target the chain
                        // source; after a dodge or block the loop below does not run and only this
                        // entry plays.
                        TargetInformations.Add(new TargetInformation() { Target = InitialHit, AttackResult = Result });

                        switch (Result)
                        {
                            case BattleCharacter.AttackResults.CRIT:
                            case BattleCharacter.AttackResults.HIT:
                            case BattleCharacter.AttackResults.GLANCING_BLOW:
                                LastBattleCharacterHit = InitialHit;
                                break;
                        }
                    }
                    //Check if chain lightning title is present
                    int ChainAmountLimit = 3;
                    // The LIGHTNING_TITLE passive raises the limit from 3 to 4, adding a third
                    // jump, and only for plain CHAIN_LIGHTNING.
                    if (SpecialParticleType == SpecialParticleTypes.CHAIN_LIGHTNING && Caster.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.LIGHTNING_TITLE) != null)
                    {
                        ChainAmountLimit++;
                    }
                    // Each pass jumps to at most one new character.
                    while (LastBattleCharacterHit != null && ChainAmount < ChainAmountLimit)
                    {
                        // GREATER_CHAIN_LIGHTNING never fills the exclusion list, so its chain may
                        // return to characters it has already struck.
                        if (SpecialParticleType != SpecialParticleTypes.GREATER_CHAIN_LIGHTNING)
                            BattleCharactersHit.Add(LastBattleCharacterHit);

                        // Candidates are the allies of the last character struck, shuffled so that
                        // the pick among in-range candidates is random.
                        List<BattleCharacter> SortableBattleCharacterList = LastBattleCharacterHit.BattleManager.GetAllies(LastBattleCharacterHit);
                        UtilityClass.Shuffle(ref SortableBattleCharacterList);
                        foreach (BattleCharacter Character in SortableBattleCharacterList)
                        {
                            if (!BattleCharactersHit.Contains(Character))
                            {
                                // A candidate qualifies when its tiles are within an air distance
                                // of 2 of the last struck character's tiles.
                                if (UtilityClass.GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(Character.BattleMapTiles, LastBattleCharacterHit.BattleMapTiles, out _) <= 2)
                                {
                                    // Each jump rolls a fresh result against the current skill.
                                    // Successful results are added to the caster's lists through
                                    // the target's first tile, and that target becomes the next
                                    // source. A dodge or block still queues an entry for playback
                                    // but ends the chain.
                                    BattleCharacter.AttackResults Result = Character.GetAttackResult(Caster, Caster.CurrentSkillToExecute);
                                    TargetInformations.Add(new TargetInformation() { Target = Character, AttackResult = Result });

                                    switch (Result)
                                    {
                                        case BattleCharacter.AttackResults.CRIT:
                                            LastBattleCharacterHit = Character;
                                            Caster.CurrentTargets.TargetsCrit.Add(Character.BattleMapTiles[0]);
                                            break;
                                        case BattleCharacter.AttackResults.HIT:
                                            LastBattleCharacterHit = Character;
                                            Caster.CurrentTargets.TargetsHit.Add(Character.BattleMapTiles[0]);
                                            break;
                                        case BattleCharacter.AttackResults.GLANCING_BLOW:
                                            LastBattleCharacterHit = Character;
                                            Caster.CurrentTargets.TargetsGlancingBlow.Add(Character.BattleMapTiles[0]);
                                            break;
                                        case BattleCharacter.AttackResults.DODGE:
                                        case BattleCharacter.AttackResults.BLOCK:
                                            LastBattleCharacterHit = null;
                                            break;
                                    }
                                    // Stops at the first qualifying candidate, so each pass adds
                                    // one entry at most.
                                    break;
                                }
                            }
                        }
                        // ChainAmount advances even when no candidate qualified; the next pass
                        // then searches again from the same character, and the limit still bounds
                        // the loop.
                        ChainAmount++;
                        if (LastBattleCharacterHit == null)
                        {
                            break;
                        }
                    }

                    // Timing scales with the queue, 0.5 s per entry. For 3 entries: execution 1.5,
                    // animation 1.8, destroy 2.3. An empty queue uses 0.1, 0.4 and 0.9. The battle
                    // manager's animation timer is extended to cover it.
                    ExecutionTime = TargetInformations.Count * 0.5f;
                    if (ExecutionTime == 0)
                    {
                        ExecutionTime = 0.1f;
                    }
                    AnimationTime = ExecutionTime + 0.3f;
                    DestroyTimer = AnimationTime + 0.5f;
                    Caster.BattleManager.ExtendAnimationTimer(AnimationTime);

                    break;
                case SpecialParticleTypes.HELL_SEEKERS:

                    // Collects each distinct character standing on the caster's hit tiles; empty
                    // tiles and repeats are skipped.
                    List<BattleCharacter> PossibleTargets = new List<BattleCharacter>();
                    foreach (BattleMapTile BattleMapTile in Caster.GetAllHitTargets())
                    {
                        if (BattleMapTile.GetBattleCharacter() != null && !PossibleTargets.Contains(BattleMapTile.GetBattleCharacter()))
                        {
                            PossibleTargets.Add(BattleMapTile.GetBattleCharacter());
                        }
                    }

                    if (PossibleTargets.Count > 0)
                    {
                        ActiveSkill TemporarySkillRef2 = Caster.CurrentSkillToExecute.GetNewInstance() as ActiveSkill;
                        // Rolls use a copy targeting enemies, and hit, crit and glancing tiles are
                        // rebuilt from these rolls after the lists are cleared.
                        TemporarySkillRef2.SetTargetType(ActiveSkill.TargetTypes.ENEMY);
                        Caster.CurrentTargets.TargetsHit.Clear();
                        Caster.CurrentTargets.TargetsCrit.Clear();
                        Caster.CurrentTargets.TargetsGlancingBlow.Clear();
                        // Random.Range with int bounds excludes the upper bound, so each bullet
                        // picks an index from 0 to Count - 1. Dodges and blocks are queued for
                        // playback but not added to any list.
                        int NumberOfBullets = BulletAmount;
                        Counter = 0;

                        TargetInformations.Clear();

                        for (int i = 0; i < NumberOfBullets; i++)
                        {
                            BattleCharacter PossibleTargetHit = PossibleTargets[Random.Range(0, PossibleTargets.Count)];
                            BattleCharacter.AttackResults Result = PossibleTargetHit.GetAttackResult(Caster, TemporarySkillRef2);
                            TargetInformations.Add(new TargetInformation() { Target = PossibleTargetHit, AttackResult = Result });
                            switch (Result)
                            {
                                case BattleCharacter.AttackResults.CRIT:
                                    Caster.CurrentTargets.TargetsCrit.Add(PossibleTargetHit.BattleMapTiles[0]);
                                    break;
                                case BattleCharacter.AttackResults.HIT:
                                    Caster.CurrentTargets.TargetsHit.Add(PossibleTargetHit.BattleMapTiles[0]);
                                    break;
                                case BattleCharacter.AttackResults.GLANCING_BLOW:
                                    Caster.CurrentTargets.TargetsGlancingBlow.Add(PossibleTargetHit.BattleMapTiles[0]);
                                    break;
                            }
                        }
                    }

                    // Seekers and impacts are gathered at the caster and hidden. The effect then
                    // rises 5 units above the caster over 1 second, which the first shot's 1.3 s
                    // start waits past.
                    transform.position = Caster.transform.position;

                    foreach (GameObject SeekerObject in SeekerObjects.Value)
                    {
                        SeekerObject.gameObject.SetActive(false);
                        SeekerObject.transform.position = transform.position;
                    }

                    foreach (GameObject Impact in Impacts.Value)
                    {
                        Impact.gameObject.SetActive(false);
                        Impact.transform.position = transform.position;
                    }

                    LeanTween.move(gameObject, Caster.transform.position + Vector3.up * 5, 1);
                    break;
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public override void CustomUpdate()
    {
        switch (SpecialParticleType)
        {
            case SpecialParticleTypes.HELL_SEEKERS:
                // Shot n launches once InnerTimer reaches 1.3 + 0.2n, for example shot 0 at 1.3 s
                // and shot 2 at 1.7 s. At most one shot launches per frame, and shots are capped
                // by the queued rolls and the seeker objects.
                if (InnerTimer >= (Counter * 0.2f + 1.3f) && Counter < TargetInformations.Count && Counter < SeekerObjects.Value.Length)
                {
                    Caster.BattleManager.GlobalSoundManager.PlayEffectSound(SecondaryAudioClip);
                    TargetInformation ActualTargetInformation = TargetInformations[Counter];
                    // The completion callback runs after Counter has been incremented, so it uses
                    // this copy to reach the right seeker and impact.
                    int ActualCounter = Counter;

                    SeekerObjects.Value[Counter].gameObject.SetActive(true);

                    // The seeker flies to the target over 0.3 s with ease-out, and the target's
                    // reaction, impact, sound and camera shake all wait for arrival.
                    LeanTween.move(SeekerObjects.Value[Counter], ActualTargetInformation.Target.transform.position, 0.3f).setEaseOutQuad().setOnComplete(() =>
                    {
                        switch (ActualTargetInformation.AttackResult)
                        {
                            case BattleCharacter.AttackResults.CRIT:
                            case BattleCharacter.AttackResults.HIT:
                            case BattleCharacter.AttackResults.GLANCING_BLOW:
                                Caster.BattleManager.StartCoroutine(ActualTargetInformation.Target.PlayHitAnimation());
                                Caster.BattleManager.StartCoroutine(ActualTargetInformation.Target.PlayParticleEffect(UtilityClass.ParticleEffects.AIR_HIT, ActualTargetInformation.AttackResult));
                                break;
                            case BattleCharacter.AttackResults.DODGE:
                                ActualTargetInformation.Target.Dodge(Caster);
                                break;
                            case BattleCharacter.AttackResults.BLOCK:
                                ActualTargetInformation.Target.Block(Caster, Caster.CurrentSkillToExecute);
                                break;
                        }
                        // Hides the seeker and shows its paired impact at the target.
                        SeekerObjects.Value[ActualCounter].gameObject.SetActive(false);
                        Impacts.Value[ActualCounter].transform.position = ActualTargetInformation.Target.transform.position;
                        Impacts.Value[ActualCounter].SetActive(true);
                        Caster.BattleManager.GlobalSoundManager.PlayEffectSound(TertiaryAudioClip);
                        Caster.BattleManager.EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, null);
                    });

                    Counter++;
                }
                break;
            case SpecialParticleTypes.CHAIN_LIGHTNING:
            case SpecialParticleTypes.CHAIN_LIGHTNING_ARROW:
            case SpecialParticleTypes.GREATER_CHAIN_LIGHTNING:
                // Link n is drawn once InnerTimer reaches 0.3n, so the first link appears at once
                // and each later one follows 0.3 s apart.
                if (InnerTimer >= (Counter * 0.3f) && Counter < TargetInformations.Count && Counter < LightningTrails.Value.Length)
                {
                    // Vector from the previous bolt's end to this target.
                    Vector3 Distance = TargetInformations[Counter].Target.transform.position - LastLightningPosition;

                    //Rotation
                    Vector3 StandardRotation = Vector3.up;
                    Vector3 ForwardDirection = Vector3.forward;
                    // Angle from up to the bolt direction around the Z axis, giving an in-plane
                    // rotation; a target straight to the right gives -90 degrees.
                    float SignedAngle = Vector3.SignedAngle(StandardRotation, Distance, ForwardDirection);

                    //Lighting Horizontal Scale to match Distance
                    float LightningScale = Distance.magnitude / 2.5f;

                    // The target's reaction plays as the bolt lands, without the delay used by the
                    // seekers.
                    switch (TargetInformations[Counter].AttackResult)
                    {
                        case BattleCharacter.AttackResults.CRIT:
                        case BattleCharacter.AttackResults.HIT:
                        case BattleCharacter.AttackResults.GLANCING_BLOW:
                            Caster.BattleManager.StartCoroutine(TargetInformations[Counter].Target.PlayHitAnimation());
                            Caster.BattleManager.StartCoroutine(TargetInformations[Counter].Target.PlayParticleEffect(UtilityClass.ParticleEffects.AIR_HIT, TargetInformations[Counter].AttackResult));
                            break;
                        case BattleCharacter.AttackResults.DODGE:
                            TargetInformations[Counter].Target.Dodge(Caster);
                            break;
                        case BattleCharacter.AttackResults.BLOCK:
                            TargetInformations[Counter].Target.Block(Caster, Caster.CurrentSkillToExecute);
                            break;
                    }
                    Caster.BattleManager.GlobalSoundManager.PlayEffectSound(AudioClip);

                    LightningTrails.Value[Counter].gameObject.SetActive(true);

                    // The trail is centred between its two endpoints and raised 0.5 units.
                    LightningTrails.Value[Counter].transform.position = LastLightningPosition + (Distance / 2) + Vector3.up * 0.5f;
                    var Size = LightningTrails.Value[Counter].sizeOverLifetime;
                    AnimationCurve Curve = new AnimationCurve();
                    Curve.AddKey(0.0f, 0.3f * LightningScale);
                    Curve.AddKey(1.0f, 0.3f * LightningScale);
                    // Constant Y size of 0.3 times LightningScale with multiplier 1, so a 5-unit
                    // bolt gives scale 2 and a size of 0.6.
                    Size.y = new ParticleSystem.MinMaxCurve(1f, Curve);

                    LightningTrails.Value[Counter].transform.eulerAngles = new Vector3(0, 0, SignedAngle);


                    // The impact is placed on the target, and the same assignment moves
                    // LastLightningPosition there for the next link.
                    LightningImpacts.Value[Counter].transform.position = LastLightningPosition = TargetInformations[Counter].Target.transform.position;
                    LightningImpacts.Value[Counter].SetActive(true);
                    Counter++;
                    Caster.BattleManager.EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, null);
                }
                break;
        }
    }

}
