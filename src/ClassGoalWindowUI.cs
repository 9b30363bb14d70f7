/*
 * Lets the player pick a target class for one character from the classes taught by unlocked
 * trainers, grouped into novice, veteran and master tiers. InitWindow loads the classes into
 * pooled ClassGoalUI slots and links them for controller navigation in rows seven wide. It also
 * shows a preview model in the chosen class's outfit. Slots report presses to
 * OnSelectClassLearnUIButton and the no-class button clears the choice; each change rebuilds the
 * preview and refreshes the accept button. OnAccept writes the choice to Character.TargetClass and
 * refreshes the overview UI, while OnClose hides the window without writing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
public class ClassGoalWindowUI : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    /// <summary>
    /// Weapons shown on the preview when a class is chosen, picked by that class's weapon type in
    /// GetStandardWeaponForClass.
    /// </summary>
    public BaseWeapon StandardGreatsword;
    public BaseWeapon StandardSwordShield;
    public BaseWeapon StandardBow;
    public BaseWeapon StandardStaff;
    public BaseWeapon StandardDaggers;

    /// <summary>
    /// Slot pools, one per tier. They hold the slots placed in the scene and grow when LoadClasses
    /// needs more; slots left over on a later load are hidden, not destroyed.
    /// </summary>
    public List<ClassGoalUI> NoviceClasses;
    public Transform NoviceClassLearnTransform;
    public List<ClassGoalUI> VeteranClasses;
    public Transform VeteranClassLearnTransform;
     public List<ClassGoalUI> MasterClasses;
    public Transform MasterClassLearnTransform;

    public GameObject ClassGoalUIPrefab;
    /// <summary>
    /// Null means the no-class option is the pending choice.
    /// </summary>
    public ClassGoalUI CurrentSelectedGoalUI;
    Character Character;
    
    Database Database;

    AdventurerOverviewUI AdventurerOverviewUI;

    public GeneralButtonUI NoClassButton;
    public Button AcceptButton;
    public ControllerPrompt AcceptControllerPrompt;

    /// <summary>
    /// The preview instance, which UpdateBattleCharacter destroys and rebuilds on every change of
    /// choice.
    /// </summary>
    public GameObject PreviewClassObject;
    public GameObject PreviewLocation;

    public ControllerInputWindow ControllerInputWindow;
    public ControllerScrollviewSupport ControllerScrollviewSupport;

    /// <summary>
    /// Runs ControllerInit on the slots already in the pools. Slots created later by LoadClasses do
    /// this themselves and are registered with the input window there.
    /// </summary>
    public void ControllerInit(){
        NoClassButton.InitControllerSelectable();
        foreach(ClassGoalUI classGoalUI in NoviceClasses){
            classGoalUI.ControllerInit();
        }
        foreach(ClassGoalUI classGoalUI in VeteranClasses){
            classGoalUI.ControllerInit();
        }
        foreach(ClassGoalUI classGoalUI in MasterClasses){
            classGoalUI.ControllerInit();
        }
        ControllerInputWindow.SetHandler(this);
    }

    /// <summary>
    /// Order matters here. LoadClasses sets CurrentSelectedGoalUI from the character's stored
    /// target class, and UpdateBattleCharacter then builds the preview from that choice.
    /// </summary>
    public void InitWindow(Character character, AdventurerOverviewUI adventurerOverviewUI, Database database){
        Character = character;

        Database = database;
        AdventurerOverviewUI = adventurerOverviewUI;
        ControllerInputWindow.StartControllerInput();
        LoadClasses();
        UpdateBattleCharacter();
        gameObject.SetActive(true);
    }

    public void OnNoClassButton(){
        // The no-class button is disabled once nothing is chosen, since pressing it again would
        // change nothing. OnSelectClassLearnUIButton enables it again.
        if(CurrentSelectedGoalUI != null){
            CurrentSelectedGoalUI.Unselect();
            NoClassButton.Button.interactable = false;
        }
        CurrentSelectedGoalUI = null;
        UpdateBattleCharacter();
        UpdateAcceptButton();     
    }

    /// <summary>
    /// Accept is enabled only when the pending choice differs from the stored target class. With no
    /// target class and nothing chosen, both sides are null and accept stays disabled; choosing any
    /// class then enables it.
    /// </summary>
    public void UpdateAcceptButton(){
        if(CurrentSelectedGoalUI != null){
            AcceptButton.interactable = Character.TargetClass != CurrentSelectedGoalUI.CharacterClass;
        }else{
            AcceptButton.interactable = Character.TargetClass != null;
        }
        AcceptControllerPrompt.SetInteractable(AcceptButton.interactable);
    }
    /// <summary>
    /// The previous slot is unselected first, so only one slot shows as chosen at a time.
    /// </summary>
    public void OnSelectClassLearnUIButton(ClassGoalUI classGoalUI){
        if(CurrentSelectedGoalUI != null){
            CurrentSelectedGoalUI.Unselect();
        }
        NoClassButton.Button.interactable = true;
        CurrentSelectedGoalUI = classGoalUI;
        CurrentSelectedGoalUI.OnMouseSelect();
        UpdateBattleCharacter();
        UpdateAcceptButton();
    }

    /// <summary>
    /// With nothing chosen, accepting clears the character's target class.
    /// </summary>
    public void OnAccept(){
        if(CurrentSelectedGoalUI != null){
            Character.TargetClass = CurrentSelectedGoalUI.CharacterClass;
        }else{
            Character.TargetClass = null;
        }
        AdventurerOverviewUI.UpdateUI();
        gameObject.SetActive(false);
    }

    public void OnClose(){
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Any weapon type other than bow, daggers, greatsword and staff gets the sword-and-shield
    /// weapon.
    /// </summary>
    public BaseWeapon GetStandardWeaponForClass(CharacterClass characterClass){
        switch (characterClass.WeaponType)
        {
            case BaseWeapon.WeaponTypes.BOW:
                return StandardBow;
            case BaseWeapon.WeaponTypes.DAGGERS:
                return StandardDaggers;
            case BaseWeapon.WeaponTypes.GREATSWORD:
                return StandardGreatsword;
            case BaseWeapon.WeaponTypes.STAFF:
                return StandardStaff;
            default:
                return StandardSwordShield;
        }
    }

    /// <summary>
    /// With nothing chosen, the preview shows the character's current class outfit with their
    /// equipped weapon. With a choice, it shows that class's outfit with the standard weapon for
    /// its type. The outfit prefab must carry AppearanceManager, SortingGroup and BattleCharacter
    /// components, since each is fetched and used without a null check.
    /// </summary>
    public void UpdateBattleCharacter(){
        if(PreviewClassObject != null){
            // Unity defers the actual destruction to the end of the frame, but the field is
            // cleared at once so the new instance takes its place.
            Destroy(PreviewClassObject);
            PreviewClassObject = null;
        }
        BaseWeapon weapon;
        if(CurrentSelectedGoalUI != null){
            PreviewClassObject = Instantiate(CurrentSelectedGoalUI.CharacterClass.GetOutfit(Character.Gender, Database), PreviewLocation.transform);
            weapon = GetStandardWeaponForClass(CurrentSelectedGoalUI.CharacterClass);
        }else{    
            PreviewClassObject = Instantiate(Character.CharacterClass.GetOutfit(Character.Gender, Database), PreviewLocation.transform);
            weapon = Character.EquippedWeapon;
        }
        PreviewClassObject.transform.localScale = Vector3.one * 30;

        AppearanceManager appearanceManager = PreviewClassObject.GetComponent<AppearanceManager>();
        UnityEngine.Rendering.SortingGroup sortingGroup = PreviewClassObject.GetComponent<UnityEngine.Rendering.SortingGroup>();

        appearanceManager.Character = Character;
        appearanceManager.initAppearance();

        sortingGroup.sortingLayerID = SortingLayer.NameToID("BattleCharacterPos02");
        sortingGroup.sortingOrder = 100;

        appearanceManager.ChangeMaskInteraction(SpriteMaskInteraction.VisibleOutsideMask);

        appearanceManager.ChangeWeapon(weapon);

        // A disabled component gets no Update or similar per-frame callbacks from Unity, so the
        // preview copy stays inert.
        PreviewClassObject.GetComponent<BattleCharacter>().enabled = false;
    }

    /// <summary>
    /// Clears the current choice, then gathers every class from the unlocked trainers in trainer
    /// order and splits them by tier. A class taught by two trainers appears twice, and a class
    /// whose tier is none of COMMON, RARE or LEGENDARY gets no slot.
    /// </summary>
    public void LoadClasses(){
        if(CurrentSelectedGoalUI != null){
            CurrentSelectedGoalUI.Unselect();
            CurrentSelectedGoalUI = null;
        }
        List<CharacterClass> learnableClasses = new List<CharacterClass>();
        foreach(Trainer trainer in Database.UnlockedTrainers){
            learnableClasses.AddRange(trainer.LearnableClasses);
        }
        List<CharacterClass> noviceClasses = 
            new List<CharacterClass>(learnableClasses.Where(characterClass => characterClass.Tier == UtilityClass.Tiers.COMMON));
        List<CharacterClass> veteranClasses = 
            new List<CharacterClass>(learnableClasses.Where(characterClass => characterClass.Tier == UtilityClass.Tiers.RARE));
        List<CharacterClass> masterClasses = 
            new List<CharacterClass>(learnableClasses.Where(characterClass => characterClass.Tier == UtilityClass.Tiers.LEGENDARY));
            
        
        int i = 0;
        List<ControllerSelectable> noviceControllerSelectables = new List<ControllerSelectable>();
        // The no-class button is index 0 of the novice navigation list, so it starts the first row
        // and novice class k sits at index k+1.
        noviceControllerSelectables.Add(NoClassButton.ControllerSelectable);
        foreach(CharacterClass characterClass in noviceClasses){

            // display it
            ClassGoalUI classGoalUI = null;
            // Reuses a pooled slot while one exists. Otherwise i equals the pool size, so the slot
            // added below becomes NoviceClasses[i] and the index read further down is valid.
            if(i < NoviceClasses.Count){
                classGoalUI = NoviceClasses[i];
                NoviceClasses[i].SetCharacterClass(Character, characterClass, 
                    AdventurerOverviewUI.CharacterClassDetailsUI, 
                    this, AdventurerOverviewUI.GetTextManager());
                NoviceClasses[i].gameObject.SetActive(true);
            }else{
                classGoalUI = Instantiate(ClassGoalUIPrefab, NoviceClassLearnTransform).GetComponent<ClassGoalUI>();
                classGoalUI.SetCharacterClass(Character, characterClass, 
                    AdventurerOverviewUI.CharacterClassDetailsUI, 
                    this, AdventurerOverviewUI.GetTextManager());
                NoviceClasses.Add(classGoalUI);

                classGoalUI.ControllerInit();
                // New slots are registered with the input window once, when created. Later loads
                // reuse them through the branch above.
                ControllerInputWindow.AddControllerSelectable(classGoalUI.ControllerSelectable);
            }
            if(classGoalUI != null){
                noviceControllerSelectables.Add(classGoalUI.ControllerSelectable);
            }


            // The slot matching the character's stored target becomes the chosen one. Tiers are
            // scanned in order, so a match in a later tier replaces an earlier one.
            if(NoviceClasses[i].CharacterClass == Character.TargetClass){
                CurrentSelectedGoalUI = NoviceClasses[i];
            }
            i += 1;
        }

        // Slots beyond this load's count stay in the pool, hidden, ready for a later load.
        for(int j = i; j < NoviceClasses.Count; j++){
            // hide the rest
            NoviceClasses[j].gameObject.SetActive(false);
        }

        // assign neighbors
        for(int j = 0; j < noviceControllerSelectables.Count; j++){
            // Consecutive entries are linked left and right, so the list reads as one line that
            // wraps across rows of seven.
            if(j > 0){
                noviceControllerSelectables[j].LeftNeighbor = noviceControllerSelectables[j-1];
                noviceControllerSelectables[j - 1].RightNeighbor = noviceControllerSelectables[j];
            }
            // From index 7 on, each entry links up to the entry seven before it. The bottom loop
            // sets bottom links in the row above from this column through that row's sixth column,
            // and a later entry overwrites the columns to its right. With only entries 7 and 8
            // below, entry 0 points down to 7 and entries 1 to 5 point to 8. Column six of that
            // row is not touched by this loop.
            if(j > 6){
                // rows
                int row = Mathf.FloorToInt(j/7);
                int modulo = j % 7;

                // assign bottom of this one as the below one
                for(int rowIndex = (row-1) * 7 + modulo; rowIndex < row * 7 - 1; rowIndex++){
                    noviceControllerSelectables[rowIndex].BottomNeighbor = noviceControllerSelectables[j];
                }

                noviceControllerSelectables[j].TopNeighbor = noviceControllerSelectables[j-7];
            }
        }


        

        // Veteran entries are linked the same way, plus links into the last novice row.
        List<ControllerSelectable> veteranControllerSelectables = new List<ControllerSelectable>();
        i = 0;
        foreach(CharacterClass characterClass in veteranClasses){

            // display it
            ClassGoalUI classGoalUI = null;
            if(i < VeteranClasses.Count){
                classGoalUI = VeteranClasses[i];
                VeteranClasses[i].SetCharacterClass(Character, characterClass, 
                    AdventurerOverviewUI.CharacterClassDetailsUI, 
                    this, AdventurerOverviewUI.GetTextManager());
                VeteranClasses[i].gameObject.SetActive(true);
            }else{
                classGoalUI = Instantiate(ClassGoalUIPrefab, VeteranClassLearnTransform).GetComponent<ClassGoalUI>();
                classGoalUI.SetCharacterClass(Character, characterClass, 
                    AdventurerOverviewUI.CharacterClassDetailsUI, 
                    this, AdventurerOverviewUI.GetTextManager());
                VeteranClasses.Add(classGoalUI);
                classGoalUI.ControllerInit();
                ControllerInputWindow.AddControllerSelectable(classGoalUI.ControllerSelectable);
            }

            if(classGoalUI != null){
                veteranControllerSelectables.Add(classGoalUI.ControllerSelectable);
            }


            if(VeteranClasses[i].CharacterClass == Character.TargetClass){
                CurrentSelectedGoalUI = VeteranClasses[i];
            }
            i += 1;
        }

        for(int j = i; j < VeteranClasses.Count; j++){
            // hide the rest
            VeteranClasses[j].gameObject.SetActive(false);
        }

        // assign neighbors
        for(int j = 0; j < veteranControllerSelectables.Count; j++){
            if(j > 0){
                veteranControllerSelectables[j].LeftNeighbor = veteranControllerSelectables[j-1];
                veteranControllerSelectables[j - 1].RightNeighbor = veteranControllerSelectables[j];
            }       
            // The first veteran entry continues the left-right chain from the last novice entry.
            if(j == 0){
                // assign the left neighbor as the last novice class
                veteranControllerSelectables[j].LeftNeighbor = noviceControllerSelectables[noviceControllerSelectables.Count - 1];
                noviceControllerSelectables[noviceControllerSelectables.Count - 1].RightNeighbor = veteranControllerSelectables[j];
            }     
            if(j <= 6){
                // first row

                // link the last novice row with this one
                int modulo = noviceControllerSelectables.Count % 7;
                if(modulo == 0 && noviceControllerSelectables.Count > 0)
                {
                    modulo = 7; // last row is full
                }

                // Each first-row veteran entry j becomes the bottom link of last-row novice
                // columns j and beyond, and later entries overwrite. With 10 novice entries,
                // modulo is 3 and the last row is 7, 8, 9. Veteran 0 sets all three, veteran 1
                // resets 8 and 9, and veteran 2 resets 9, so each column points straight down when
                // a veteran entry sits below it.
                for(int rowIndex = noviceControllerSelectables.Count - modulo + j; rowIndex < noviceControllerSelectables.Count; rowIndex++){
                    // assigning novice indices
                    noviceControllerSelectables[rowIndex].BottomNeighbor = veteranControllerSelectables[j];
                }

                // The up link goes to the novice entry in the same column, or to the last novice
                // entry when the novice row is shorter. With 10 novice entries, veteran 5 goes up
                // to entry 9.
                if(noviceControllerSelectables.Count - modulo + j < noviceControllerSelectables.Count){
                    veteranControllerSelectables[j].TopNeighbor = noviceControllerSelectables[noviceControllerSelectables.Count - modulo + j];
                }else{
                    veteranControllerSelectables[j].TopNeighbor = noviceControllerSelectables[noviceControllerSelectables.Count - 1];
                }
                
            }else{
                // rows
                int row = Mathf.FloorToInt(j/7);
                int modulo = j % 7;

                // assign bottom of this one as the below one
                for(int rowIndex = (row-1) * 7 + modulo; rowIndex < row * 7 - 1; rowIndex++){
                    veteranControllerSelectables[rowIndex].BottomNeighbor = veteranControllerSelectables[j];
                }
                veteranControllerSelectables[j].TopNeighbor = veteranControllerSelectables[j - 7];
            }
        }

        // With no veteran slots, the master tier links to the novice tier instead.
        if(veteranControllerSelectables.Count == 0){
            // This assigns the same list rather than a copy, so the master links below set
            // neighbors directly on the novice entries.
            veteranControllerSelectables = noviceControllerSelectables;
        }
        // Master slots are pooled and linked in the same way as veteran slots.
        List<ControllerSelectable> masterControllerSelectables = new List<ControllerSelectable>();
        i = 0;
        foreach(CharacterClass characterClass in masterClasses){

            // display it
            ClassGoalUI classGoalUI = null;
            if(i < MasterClasses.Count){
                classGoalUI = MasterClasses[i];
                MasterClasses[i].SetCharacterClass(Character, characterClass, 
                    AdventurerOverviewUI.CharacterClassDetailsUI, 
                    this, AdventurerOverviewUI.GetTextManager());
                MasterClasses[i].gameObject.SetActive(true);
            }else{
                classGoalUI = Instantiate(ClassGoalUIPrefab, MasterClassLearnTransform).GetComponent<ClassGoalUI>();
                classGoalUI.SetCharacterClass(Character, characterClass, 
                    AdventurerOverviewUI.CharacterClassDetailsUI, 
                    this, AdventurerOverviewUI.GetTextManager());
                MasterClasses.Add(classGoalUI);
                classGoalUI.ControllerInit();
                ControllerInputWindow.AddControllerSelectable(classGoalUI.ControllerSelectable);

            }

            if(classGoalUI != null){
                masterControllerSelectables.Add(classGoalUI.ControllerSelectable);
            }


            if(MasterClasses[i].CharacterClass == Character.TargetClass){
                CurrentSelectedGoalUI = MasterClasses[i];
            }
            i += 1;
        }


        for(int j = i; j < MasterClasses.Count; j++){
            // hide the rest
            MasterClasses[j].gameObject.SetActive(false);
        }
        
         // assign neighbors
        for(int j = 0; j < masterControllerSelectables.Count; j++){
            if(j > 0){
                masterControllerSelectables[j].LeftNeighbor = masterControllerSelectables[j-1];
                masterControllerSelectables[j - 1].RightNeighbor = masterControllerSelectables[j];
            }     
            if(j == 0){
                // assign the left neighbor as the last veteran class
                masterControllerSelectables[j].LeftNeighbor = veteranControllerSelectables[veteranControllerSelectables.Count - 1];
                veteranControllerSelectables[veteranControllerSelectables.Count - 1].RightNeighbor = masterControllerSelectables[j];
            }     
            if(j <= 6){
                // first row

                // link the last veteran row with this one
                int modulo = veteranControllerSelectables.Count % 7;
                if(modulo == 0 && veteranControllerSelectables.Count > 0)
                {
                    modulo = 7; // last row is full
                }

                // This loop starts at the first column of the upper row for every j. So once the
                // first master row is done, every entry in the last upper row points down to the
                // last master entry of that row. With three masters, all of them point to master
                // 2.
                for(int rowIndex = veteranControllerSelectables.Count - modulo; rowIndex < veteranControllerSelectables.Count; rowIndex++){
                    // assigning veteran indices
                    veteranControllerSelectables[rowIndex].BottomNeighbor = masterControllerSelectables[j];
                }

                // Up links follow the same column rule as in the veteran tier.
                if(veteranControllerSelectables.Count - modulo + j < veteranControllerSelectables.Count){
                    masterControllerSelectables[j].TopNeighbor = veteranControllerSelectables[veteranControllerSelectables.Count - modulo + j];
                }else{
                    masterControllerSelectables[j].TopNeighbor = veteranControllerSelectables[veteranControllerSelectables.Count - 1];
                }
                
            }else{
                // rows
                int row = Mathf.FloorToInt(j/7);
                int modulo = j % 7;

                // assign bottom of this one as the below one
                for(int rowIndex = (row-1) * 7 + modulo; rowIndex < row * 7 - 1; rowIndex++){
                    masterControllerSelectables[rowIndex].BottomNeighbor = masterControllerSelectables[j];
                }
                masterControllerSelectables[j].TopNeighbor = masterControllerSelectables[j - 7];
            }
        }




        // Restores the visible choice after loading. A matching slot is marked chosen, takes
        // controller focus, and enables the no-class button. Without a match, focus goes to the
        // no-class button, which is disabled.
        if(CurrentSelectedGoalUI != null){

            CurrentSelectedGoalUI.OnMouseSelect();
            NoClassButton.Button.interactable = true;
            ControllerInputWindow.SetCurrentSelected(CurrentSelectedGoalUI.ControllerSelectable);
        }else{
            NoClassButton.Button.interactable = false;
            ControllerInputWindow.SetCurrentSelected(NoClassButton.ControllerSelectable);
        }

    }

    public void OnContinueInput()
    {
        //nothing
    }

    public void OnStartInput()
    {
        // nothing
    }

    public void OnSouthButton()
    {
        // nothing     
    }

    public void OnEastButton()
    {
       // nothing     
    }

    public void OnNorthButton()
    {
       // nothing     
    }

    public void OnWestButton()
    {
        // nothing  
    }

    public void OnMoveRight()
    {
        // nothing    
    }

    public void OnMoveLeft()
    {
       // nothing      
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
        // nothing
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
        // nothing
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        // The start button accepts only when the accept button would, so it never commits an
        // unchanged choice.
        if(AcceptButton.interactable){
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            OnAccept();
        }
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
        // nothing
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
        // nothing
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
        // nothing
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
        // nothing
    }

    public void OnMoveUp()
    {
        // nothing
    }

    public void OnMoveDown()
    {
       // nothing
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
        // nothing
    }
}
