/*
 * Holds the state and behaviour shared by every status effect asset: duration, source characters,
 * icon, magnitude and the resist flag. It also declares the abstract hooks each effect type
 * implements to apply, describe, save and remove itself. A subclass saves by filling its own
 * SaveDataStatusEffect subclass and passing it to SaveStatusEffectData. It restores in two steps:
 * LoadSaveStatusEffectData copies plain values and resolves the sprite, then
 * LoadSaveStatusEffectReferences looks up the source character by ID. GetDurationText and
 * GetStatusChance build the duration and chance text fragments that the subclasses' descriptions
 * share.
 */
using UnityEngine;

public abstract class StatusEffect : ScriptableObject, ISavable
{
    /// <summary>
    /// Serialized base of every effect's save record. It holds the values SaveStatusEffectData
    /// writes, with the source character and sprite stored as ID strings instead of object
    /// references.
    /// </summary>
    [System.Serializable]

    public abstract class SaveDataStatusEffect : SaveDataType
    {
        public int Duration;
        public string CharacterSource;
        public string SpriteID;
        public DurationTypes DurationType;
        public bool Infinite;
        public int Magnitude;
        public bool Resistable;
    }

    //SHARED VARIABLES BETWEEN STATUSEFFECTS
    [SerializeField] protected int Duration;
    /// <summary>
    /// Battle-side source, set through SetSource(BattleCharacter). It is not written to save data,
    /// unlike CharacterSource, which is saved as its ID.
    /// </summary>
    protected BattleCharacter Source;
    protected BattleCharacter Target;
    protected Character CharacterSource;
    public SpriteScriptableObject Sprite;
    public enum DurationTypes { TURN, ROUND};
    public DurationTypes DurationType;
    [HideInInspector] public bool AlreadyResolvedThisRound;
    [SerializeField] protected bool Infinite;
    public UnityEngine.Localization.LocalizedString DescriptionKey;
    public GameText.GameTextStruct Description;
    public bool Hidden;
    public int Magnitude;
    public bool Resistable;
    public bool CannotBeRemoved;
    protected GameObject StatusEffectObject; //REFERENCE ON WHAT'S SHOWN IN THE STATUS EFFECT PANEL
    public enum EffectReductionTypes {NONE, START_OF_TURN, END_OF_TURN};

    /// <summary>
    /// Tells GetDurationText how to word a TURN duration of zero: START_OF_TURN still reads as a
    /// single turn.
    /// </summary>
    public abstract EffectReductionTypes GetEffectReductionType();

    public abstract string getStatusDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager);
    public abstract string GetSimpleTooltipDescription(TextManager textManager);
    public abstract bool IsNegative();
    public enum StatusEffectTypes { SIMPLE, DOT, BUFF, ENCHANTMENT, COUNTDOWN, APPLY_STATUSEFFECT, REGENERATION, ENHANCE_NEXT_SKILL, MORALE_SKILL, SPECIAL_STATUSEFFECT_STACK, TRIGGER_EFFECT, AURA, ADD_EFFECTS_TO_SKILL, COMBO_STATUSEFFECT };
    public abstract void ApplyEffect(BattleCharacter battleCharacter); //CALLED EVERY TURN TO ALLOW THE EFFECT TO TRIGGER
    public abstract void ApplyEffect(Character character);
    public abstract StatusEffectTypes GetStatusEffectType();
    public abstract void OnRemove(BattleCharacter battleCharacter);
    public abstract SaveDataType SaveData();
    public abstract void LoadData(SaveDataType saveDataType, Database globalDatabase);

    
    public abstract void LoadReferences(SaveDataType saveDataType, Database globalDatabase);
    public SaveDataType SaveStatusEffectData(StatusEffect.SaveDataStatusEffect saveDataStatusEffect)
    {
        saveDataStatusEffect.Duration = Duration;
        // A null CharacterSource leaves the record's field untouched, so no ID is saved for
        // effects without a Character source.
        if (CharacterSource != null)
        {
            saveDataStatusEffect.CharacterSource = CharacterSource.GetID();
        }
        // Sprite must be set, because its ID is read unconditionally.
        saveDataStatusEffect.SpriteID = Sprite.ID;
        saveDataStatusEffect.DurationType = DurationType;
        saveDataStatusEffect.Infinite = Infinite;
        saveDataStatusEffect.Magnitude = Magnitude;
        saveDataStatusEffect.Resistable = Resistable;
        return saveDataStatusEffect;
    }

    public virtual int GetDuration() {
        return Duration;
    }

    public virtual void SetDuration(int duration)
    {
        Duration = duration;
    }

    /// <summary>
    /// Decrements by one with no lower bound, so the value can go below zero. GetDurationText gives
    /// zero and negative TURN durations the end-of-turn text unless the reduction type is
    /// START_OF_TURN.
    /// </summary>
    public virtual void ReduceDuration() {
        Duration -= 1;
    }
    public virtual bool IsInfinte() {
        return Infinite;
    }

    public void SetInfinite(bool infinite)
    {
        Infinite = infinite;
    }

    public void LoadSaveStatusEffectData(StatusEffect.SaveDataStatusEffect saveDataStatusEffect, Database database)
    {
        Duration = saveDataStatusEffect.Duration;
        Sprite = database.GetSpriteScriptableObject(saveDataStatusEffect.SpriteID);
        DurationType = saveDataStatusEffect.DurationType;
        Infinite = saveDataStatusEffect.Infinite;
        Magnitude = saveDataStatusEffect.Magnitude;
        Resistable = saveDataStatusEffect.Resistable;
    }
    public void LoadSaveStatusEffectReferences(StatusEffect.SaveDataStatusEffect saveDataStatusEffect, Database database)
    {
        // Runs separately from LoadSaveStatusEffectData. The lookup is skipped when the saved ID
        // equals the empty string.
        if (saveDataStatusEffect.CharacterSource != "")
        {
            CharacterSource = database.GetCharacter(saveDataStatusEffect.CharacterSource);
        }
        
    }

    public void SetTarget(BattleCharacter battleCharacter)
    {
        Target = battleCharacter;
    }

    /// <summary>
    /// Returns the empty string for infinite effects, and callers test for that with IsNullOrEmpty
    /// to drop the duration wrapper. ROUND effects get the singular text only at exactly 1 and the
    /// plural text otherwise, so 3 rounds fill #AMOUNT with 3. TURN effects get the plural text
    /// above 1, the single-turn text at 1 or at 0 with START_OF_TURN reduction, and the end-of-turn
    /// text for anything else.
    /// </summary>
    public string GetDurationText(TextManager textManager)
    {
        string DurationText = "";
        
        if (!Infinite)
        { 
            if (DurationType == DurationTypes.ROUND)
            {
                if (Duration == 1)
                {
                    DurationText = textManager.GetTextByID("EFFECT_SINGLEROUND_DESCRIPTION");
                }
                else
                {
                    DurationText = textManager.GetTextByID("EFFECT_ROUNDS_DESCRIPTION", new System.Collections.Generic.List<VariableReplacer>() { new VariableReplacer("#AMOUNT", Duration) });
                }
            }
            else
            {
                if (Duration > 1)
                {
                    DurationText = textManager.GetTextByID("EFFECT_TURNS_DESCRIPTION", new System.Collections.Generic.List<VariableReplacer>() { new VariableReplacer("#AMOUNT", Duration) });
                }
                else
                if (Duration == 1 || (Duration == 0 && GetEffectReductionType() == EffectReductionTypes.START_OF_TURN))
                {
                    DurationText = textManager.GetTextByID("EFFECT_SINGLETURN_DESCRIPTION");
                }
                else
                {
                    DurationText = textManager.GetTextByID("EFFECT_ENDOFTURN_DESCRIPTION");
                }
            }
        }
        return DurationText;
    }

    public virtual void SetSource(BattleCharacter source)
    {
        Source = source;
    }

    public virtual void SetSource(Character source) {
        CharacterSource = source;
    }

    public BattleCharacter GetSource()
    {
        return Source;
    }

    /// <summary>
    /// GETTERS AND SETTERS QUE EVITEN QUE SE CAMBIE EL VALOR SIN UTILIZAR ESTOS METODOS
    /// </summary>

    public GameObject GetStatusObject()
    {
        return StatusEffectObject;
    }

    public void SetStatusObject(GameObject statusEffectObject)
    {
        StatusEffectObject = statusEffectObject;
    }

    /// <summary>
    /// Empty unless Resistable. Otherwise Magnitude is shown as a percentage: Magnitude 40 gives
    /// the localized left parenthesis, "40% ", the BASE_CHANCE_TEXT string and the right
    /// parenthesis.
    /// </summary>
    public string GetStatusChance(TextManager textManager)
    {
        string StatusChance = "";
        if (Resistable)
        {
            StatusChance = UtilityClass.GetLocalizedLeftParenthese() + Magnitude.ToString() + "% " + textManager.GetTextByID("BASE_CHANCE_TEXT") + UtilityClass.GetLocalizedRightParenthese();
        }
        return StatusChance;
    }



    /// <summary>
    /// Editor validation hook. Durations above 100 are integer-divided by 100, so 250 becomes 2,
    /// while 100 itself is left alone. It logs an error on the asset when description text exists
    /// but no localization key is set.
    /// </summary>
    private void OnValidate()
    {
        if(Duration > 100)
        {
            Duration /= 100;
        }

        if (!string.IsNullOrEmpty(Description.Text) && DescriptionKey.IsEmpty)
        {
            Debug.LogError(name + ": Missing key", this);
        }
    }
}
