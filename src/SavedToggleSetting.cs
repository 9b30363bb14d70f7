/*
 * Binds a Toggle to the boolean Database setting under ID: Init loads any stored value,
 * OnValueChanged reports changes back.
 */
using UnityEngine;
using UnityEngine.UI;

public class SavedToggleSetting : MonoBehaviour
{
    public string ID;
    public Toggle Toggle;
    public Database Database;

    public void OnValueChanged(bool value)
    {
        Database.OnToggleChanged(ID, value);
    }

    public void Init(Database database)
    {
        Database = database;
        bool setting;
        if (database.ToggleSettings.TryGetValue(ID, out setting))
            Toggle.isOn = setting;
    }
}
