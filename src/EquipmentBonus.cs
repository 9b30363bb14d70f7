/*
 * Serializable bonus attached to equipment: either a stat change or a unique effect, with text
 * helpers and a save record. STATBUFF uses Magnitude, AffectedStat and Percentile, while UNIQUE
 * uses UniqueBonusType and EffectDescriptionID; ConditionalField shows each field in the inspector
 * only for its type. SaveData and LoadData round-trip those six plain fields through
 * SaveDataEquipmentBonus, and the EffectDescription text object is not part of the record. Only
 * STATBUFF and the MANUAL unique type produce text; every other case returns an empty string.
 */
using MyBox;
using static UtilityClass;

[System.Serializable]
public class EquipmentBonus : ISavable
{
    public enum BonusTypes
    {
        STATBUFF,
        ELEMENTAL_ENCHANTMENT,
        UNIQUE,
    }

    public enum UniqueBonusTypes
    {
        MANUAL,
        MASK_OF_THE_BETRAYER,
    }

    public BonusTypes BonusType;
    [ConditionalField(nameof(BonusType), false, BonusTypes.STATBUFF)] public int Magnitude;
    [ConditionalField(nameof(BonusType), false, BonusTypes.STATBUFF)] public BattleStats AffectedStat;
    [ConditionalField(nameof(BonusType), false, BonusTypes.STATBUFF)] public bool Percentile;
    [ConditionalField(nameof(BonusType), false, BonusTypes.UNIQUE)] public UniqueBonusTypes UniqueBonusType;
    [ConditionalField(nameof(BonusType), false, BonusTypes.UNIQUE)] public string EffectDescriptionID;
    public GameText EffectDescription;

    public BonusTypes GetBonusTypes()
    {
        return BonusType;
    }

    /// <summary>
    /// Copies field by field; EffectDescription is shared by reference with the original rather
    /// than duplicated.
    /// </summary>
    public EquipmentBonus GetCopy()
    {
        EquipmentBonus newObject = new EquipmentBonus();
        newObject.BonusType = BonusType;
        newObject.Magnitude = Magnitude;
        newObject.AffectedStat = AffectedStat;
        newObject.Percentile = Percentile;
        newObject.UniqueBonusType = UniqueBonusType;
        newObject.EffectDescription = EffectDescription;

        return newObject;
    }
    public string GetDescription(TextManager textManager)
    {
        return GetDescription(textManager, false);
    }

    public string GetDescription(TextManager textManager, bool lightBackground)
    {
        switch (BonusType)
        {
            case BonusTypes.STATBUFF:
                // The line is shown as a percentage if either the Percentile field is set or
                // IsPercentile reports the stat as percentile-based.
                bool percentile = IsPercentile(AffectedStat);

                return textManager.GetItemNumericalBonusDescription(Magnitude, textManager.GetBattleStatDescription(AffectedStat), Percentile || percentile, IsReverseGood(AffectedStat), lightBackground);
            // ELEMENTAL_ENCHANTMENT, and unique types other than MANUAL, reach the final return
            // and give an empty string.
            case BonusTypes.UNIQUE:
                switch (UniqueBonusType)
                {
                    case UniqueBonusTypes.MANUAL:
                        return textManager.GetTextByID("MANUAL_EQUIPMENT_BONUS_TEXT");
                }
                break;
        }

        return "";
    }

    public string GetDescriptionColorless(TextManager textManager)
    {
        switch (BonusType)
        {
            case BonusTypes.STATBUFF:
                // Here the % suffix depends on IsPercentile alone; the Percentile field is not
                // read.
                bool percentile = IsPercentile(AffectedStat);
                bool reverseGood = IsReverseGood(AffectedStat);

                // Across the branches, the sign is "+" for any positive Magnitude and for zero on
                // a normal stat, and empty otherwise, since a negative number already prints its
                // minus. For example, -5 on a normal stat gives "-5", 5 on a reverse-good stat
                // gives "+5", and 0 on a reverse-good stat gives "0".
                string sign = "";
                if (Magnitude < 0 && !reverseGood || Magnitude > 0 && reverseGood)
                {
                    if (reverseGood)
                    {
                        sign = "+";
                    }
                }
                else
                {
                    if (!reverseGood)
                    {
                        sign = "+";
                    }
                }

                string values = Magnitude.ToString();
                if (percentile)
                {
                    values += "%";
                }
                // StatLine is filled through the #SIGN, #VALUE and #STAT placeholders, for example
                // "+", "10%" and the stat's name.
                return GetLocalizedStringTextWithVariables(textManager.StatLine, new System.Collections.Generic.List<VariableReplacer>() { new VariableReplacer("#SIGN", sign), new VariableReplacer("#VALUE", values), new VariableReplacer("#STAT", textManager.GetBattleStatDescription(AffectedStat)) });
            case BonusTypes.UNIQUE:
                switch (UniqueBonusType)
                {
                    case UniqueBonusTypes.MANUAL:
                        return textManager.GetTextByID("MANUAL_EQUIPMENT_BONUS_TEXT");
                }
                break;
        }

        return "";
    }

    [System.Serializable]
    public class SaveDataEquipmentBonus : SaveDataType
    {
        public BonusTypes BonusType;
        public int Magnitude;
        public BattleStats AffectedStat;
        public bool Percentile;
        public UniqueBonusTypes UniqueBonusType;
        public string EffectDescriptionID;
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // EquipmentBonus is a plain class, so it is built with new and then filled by
            // LoadData.
            EquipmentBonus loadedData = new EquipmentBonus();
            loadedData.LoadData(this, globalDatabase);
            return loadedData;
        }
    }

    public SaveDataType SaveData()
    {
        SaveDataEquipmentBonus saveDataEquipmentBonus = new SaveDataEquipmentBonus();
        saveDataEquipmentBonus.BonusType = BonusType;
        saveDataEquipmentBonus.Magnitude = Magnitude;
        saveDataEquipmentBonus.AffectedStat = AffectedStat;
        saveDataEquipmentBonus.Percentile = Percentile;
        saveDataEquipmentBonus.UniqueBonusType = UniqueBonusType;
        saveDataEquipmentBonus.EffectDescriptionID = EffectDescriptionID;

        return saveDataEquipmentBonus;
    }

    public void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataEquipmentBonus saveDataEquipmentBonus = saveDataType as SaveDataEquipmentBonus;

        BonusType = saveDataEquipmentBonus.BonusType;
        Magnitude = saveDataEquipmentBonus.Magnitude;
        AffectedStat = saveDataEquipmentBonus.AffectedStat;
        Percentile = saveDataEquipmentBonus.Percentile;
        UniqueBonusType = saveDataEquipmentBonus.UniqueBonusType;
        EffectDescriptionID = saveDataEquipmentBonus.EffectDescriptionID;
    }

    /// <summary>
    /// Nothing needs resolving after loading, because all saved fields are plain values.
    /// </summary>
    public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
    }

}
