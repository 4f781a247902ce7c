namespace CommonCode
{
    /// <summary>
    /// Matches light presets by id, for the preset lookups of LightDark.
    /// </summary>
    public class CfgFilter
    {
        public string id;

        public bool MatchesId(LightCfg cfg)
        {
            return cfg != null && cfg._id == id;
        }
    }
}
