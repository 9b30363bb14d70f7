/// <summary>
/// Holds fixed GUID-formatted string IDs in two regions, GE and QE, as static string fields.
/// </summary>
public static class GeneralIDListClass
{
    #region GE

    public static string GE_UnsafeRoads = "9b223c04-5753-4d59-a72b-f722998e4ec9";
    public static string GE_MedicalSupplies = "b806d73c-184a-4ff4-bc1e-cda9200bfdc7";

    #endregion

    #region QE

    public static string QE_SpookyPlace = "1c34ec9c-158d-49c2-b844-1352e1a92945";
    public static string QE_Weaklings = "d73d2e1f-9503-4ac5-9e34-22c25e83a691";

    #endregion

}
