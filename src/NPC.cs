/*
 * Dialogue character data: localized names, with an alternate name that applies once its
 * requirement is met, a talking dialogue, random location lines and per-emotion sprite sheets. The
 * sheets live in a separately loaded Addressables asset. The sprite getters all go through
 * GetNPCDialogueEmotions, which loads that asset synchronously, and fall back to StandardSprite
 * when an emotion has no sprites. LoadAssets lets the scene manager load the emotion asset
 * together with other assets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using MyBox;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

/// <summary>
/// Typed asset reference, so the inspector accepts only NPCDialogueEmotions assets; the GUID is
/// passed on to the base reference.
/// </summary>
[System.Serializable]
public class AssetReferenceNPCDialogueEmotion : AssetReferenceT<NPCDialogueEmotions>
{
    public AssetReferenceNPCDialogueEmotion(string guid) : base(guid)
    {
    }
}
[CreateAssetMenu(fileName = "New NPC", menuName = "DialogueSystem/NPCs")]
public class NPC : BaseScriptableObject
{
    /// <summary>
    /// Sprites for one emotion: a still sprite plus lists of closed-mouth and open-mouth frames.
    /// </summary>
    [System.Serializable]
    public struct EmotionSprites
    {
        public DialogueSystem.Emotions Emotion;
        public Sprite BaseSprite;
        public List<Sprite> ClosedMouthSpriteSheet;
        public List<Sprite> OpenMouthSpriteSheet;

    }
    public LocalizedString NameKey;
    [SerializeField]
    public GameText.GameTextStruct Name;
    public bool AlternateName;
    [ConditionalField(nameof(AlternateName))]
    [SerializeField]
    protected LocalizedString OtherNameKey;
    [SerializeField]
    protected GameText.GameTextStruct OtherName;
    [ConditionalField(nameof(AlternateName))]
    public ObjectRequirements.ObjectRequirementStruct OthernameRequirement;
    [SerializeField]
    public AssetReferenceNPCDialogueEmotion AssetReferenceNPCDialogueEmotion;
    public Sprite StandardSprite;
    public Dialogue TalkingDialogue;
    /// <summary>
    /// Parallel to LocationDialogues: the same index picks a key and its text, so both lists need
    /// the same length.
    /// </summary>
    public List<LocalizedString> LocationDialogueKeys = new List<LocalizedString>();
    public List<GameText.GameTextStruct> LocationDialogues;

    AsyncOperationHandle<NPCDialogueEmotions> Handle;

    /// <summary>
    /// The alternate name is used only when AlternateName is set and its requirement holds for the
    /// database state.
    /// </summary>
    public string GetName(Database database, TextManager textManager)
    {
        if(AlternateName && OthernameRequirement.DoesStateFulfillRequirements(database))
        {
            return UtilityClass.GetLocalizedStringTextWithVariables(OtherNameKey, OtherName);
        }
        return UtilityClass.GetLocalizedStringTextWithVariables(NameKey, Name);
    }
    /// <summary>
    /// True when some option of the first scene is available and leads to a non-repeatable scene.
    /// False when there is no talking dialogue.
    /// </summary>
    public bool HasNewDialogueOptions(Database database)
    {
        bool HasOption = false;

        if(TalkingDialogue != null)
        {
            foreach(DialogueSystem.DialogueOption option in TalkingDialogue.FirstScene.DialogueOptions)
            {
                if(option.IsAvailable(database) && !option.NextScene.Repeatable)
                {
                    HasOption = true;
                    break;
                }
            }
        }

        return HasOption;
    }

    public void LoadAssets(GlobalSceneManager globalSceneManager)
    {
        if(AssetReferenceNPCDialogueEmotion.RuntimeKeyIsValid())
        {
            globalSceneManager.AddAssetReferencesToLoadTogeter(new List<AssetReference>() { AssetReferenceNPCDialogueEmotion });
        }
    }
    /// <summary>
    /// Picks one index evenly, since the int overload of Random.Range excludes the upper bound, and
    /// uses it in both lists.
    /// </summary>
    public string GetLocationDialogueLine(TextManager textManager)
    {
        int dialogueIndex = Random.Range(0, LocationDialogues.Count);
        return UtilityClass.GetLocalizedStringTextWithVariables(LocationDialogueKeys[dialogueIndex], LocationDialogues[dialogueIndex]);
    }
    /// <summary>
    /// Editor check that logs an error when the emotion reference has no valid key or the two
    /// location dialogue lists differ in length.
    /// </summary>
    private void OnValidate()
    {

        if(!AssetReferenceNPCDialogueEmotion.RuntimeKeyIsValid())
        {
            Debug.LogError(this.name + " Missing emotions", this);
        }
        if(LocationDialogues != null)
        {
            if(LocationDialogues.Count != LocationDialogueKeys.Count)
            {
                Debug.LogError(this.name + " Missing Dialogues", this);
            }
        }
    }
    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }
    /// <summary>
    /// If no sheet matches the emotion, FirstOrDefault yields a default struct whose lists are
    /// null, so the result is a one-element list holding StandardSprite. The same happens when the
    /// matching list is empty.
    /// </summary>
    public List<Sprite> GetClosedMouthSprite(DialogueSystem.Emotions emotion)
    {
        List<Sprite> sprites = new List<Sprite>();
        EmotionSprites emotionSheet = GetNPCDialogueEmotions().DialogueSprites.FirstOrDefault(sheet => sheet.Emotion == emotion);
        if(emotionSheet.ClosedMouthSpriteSheet != null)
        {
            sprites = emotionSheet.ClosedMouthSpriteSheet;
        }
        if(sprites.Count == 0)
        {
            sprites.Add(StandardSprite);
        }
        return sprites;
    }

    /// <summary>
    /// A missing or unset emotion sheet leaves BaseSprite null, which falls back to StandardSprite.
    /// </summary>
    public Sprite GetStandardSprite(DialogueSystem.Emotions emotion)
    {
        EmotionSprites emotionSheet = GetNPCDialogueEmotions().DialogueSprites.FirstOrDefault(sheet => sheet.Emotion == emotion);
        if(emotionSheet.BaseSprite != null)
        {
            return emotionSheet.BaseSprite;
        }

        return StandardSprite;
    }
    /// <summary>
    /// Returns the result of Handle when that handle is valid. Otherwise it loads the asset by its
    /// reference and blocks until the load finishes. Returns null when the reference key is not
    /// valid.
    /// </summary>
    public NPCDialogueEmotions GetNPCDialogueEmotions()
    {
        if(Handle.IsValid())
        {
            Handle.WaitForCompletion();
            return Handle.Result;
        }

        NPCDialogueEmotions npcDialogueEmotions = null;
        if(AssetReferenceNPCDialogueEmotion.RuntimeKeyIsValid())
        {
            AsyncOperationHandle<NPCDialogueEmotions> loadHandle = Addressables.LoadAssetAsync<NPCDialogueEmotions>(AssetReferenceNPCDialogueEmotion);
            loadHandle.WaitForCompletion();
            npcDialogueEmotions = loadHandle.Result;
            Addressables.Release<NPCDialogueEmotions>(loadHandle);
        }
        return npcDialogueEmotions;
    }
    public List<Sprite> GetOpenMouthSprite(DialogueSystem.Emotions emotion)
    {
        List<Sprite> sprites = new List<Sprite>();
        EmotionSprites emotionSheet = GetNPCDialogueEmotions().DialogueSprites.FirstOrDefault(sheet => sheet.Emotion == emotion);
        if(emotionSheet.OpenMouthSpriteSheet != null)
        {
            sprites = emotionSheet.OpenMouthSpriteSheet;
        }
        if(sprites.Count == 0)
        {
            sprites.Add(StandardSprite);
        }
        return sprites;
    }
}
