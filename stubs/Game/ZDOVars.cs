// Stand-in for the game's own classes, written from this plug-in's calls.
public static class ZDOVars
{
    public static readonly int s_accTime = "accTime".GetStableHashCode();
    public static readonly int s_bakeTimer = "bakeTimer".GetStableHashCode();
    public static readonly int s_fuel = "fuel".GetStableHashCode();
    public static readonly int s_item0 = "item0".GetStableHashCode();
    public static readonly int s_location = "location".GetStableHashCode();
    public static readonly int s_pickedTime = "pickedTime".GetStableHashCode();
    public static readonly int s_plantTime = "plantTime".GetStableHashCode();
    public static readonly int s_product = "product".GetStableHashCode();
    public static readonly int s_queued = "queued".GetStableHashCode();
    public static readonly int s_seed = "seed".GetStableHashCode();
    public static readonly int s_stamina = "stamina".GetStableHashCode();
    public static readonly int s_startTime = "startTime".GetStableHashCode();
    public static readonly int s_state = "state".GetStableHashCode();
}
