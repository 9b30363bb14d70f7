/*
 * Polls every frame until the global Database is found, then hands it this scene's database
 * assets. Once found, Database stays non-null, so the assignments happen a single time.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingDatabasesScript : MonoBehaviour
{
    public CharactersDB CharactersDBReference;
    public BattleNPCDatabase BattleNPCDatabaseReference;
    public ItemDatabase ItemDBReference;
    public HairDatabase HairDBReference;
    public SkillsDatabase SkillsDatabaseReference;
    public MiscDatabase MiscDBReference;
    public QuestsDatabase QuestsDBReference;

    private Database Database;
    private void Update()
    {
        if(Database == null)
        {
            // While the search fails, it repeats on each later frame, so the assignments wait
            // until the global object exists.
            Database = UtilityClass.FindGlobalDatabase(ref Database);
            if(Database != null)
            {
                Database.CharactersDB = CharactersDBReference;
                Database.BattleNPCDatabase = BattleNPCDatabaseReference;
                Database.ItemDB = ItemDBReference;
                Database.HairDB = HairDBReference;
                Database.SkillsDB = SkillsDatabaseReference;
                Database.MiscDatabase = MiscDBReference;
                Database.QuestsDatabase = QuestsDBReference;
                
            }
        }
    }
}
