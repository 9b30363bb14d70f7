/// <summary>
/// Base for guild upgrade items: typed GUILD_UPGRADE, equal to any item sharing its ID, with
/// subclasses defining OnAquire.
/// </summary>
public abstract class GuildUpgradeItem : BaseItem
{
	public abstract void OnAquire(HubManager hubManager);

	public override ItemTypes GetItemType()
	{
		return ItemTypes.GUILD_UPGRADE;
	}

	public override bool IsEqual(BaseItem baseItem)
	{
		return baseItem.ID == ID;
	}
}
