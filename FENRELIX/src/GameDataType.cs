namespace FENRELIX
{
    /// <summary>
    /// The categories of game data GameDataManager loads, one folder of data files each.
    /// </summary>
    public enum GameDataType
    {
        Invalid = -1,
        Animation = 0,
        Obstacle,
        Unit,
        Weapon,
        Projectile,
        DamageField,
        Loot,
        Bloom,
        Flyer,
        MapArea,
        Conversation,
        ConnectedPaths,
        LivePlayer,
    }
}
