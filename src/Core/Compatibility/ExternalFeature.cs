namespace Brivovel.Core.Compatibility
{
    /// <summary>
    /// Features that another loaded mod may already provide, so NORLAZO's own copy stands down.
    /// </summary>
    internal enum ExternalFeature
    {
        PathTravel,
        WarmTorches,
        UnlockNotifications,
        AreaRepair,
        PathsideAssistance,
        LogoutPersistence
    }
}
