namespace Pelsavex.SkillsToPayBills
{
    /// <summary>
    /// BepInEx ConfigurationManager reads these fields by name, so keep them as named.
    /// </summary>
    public class ConfigurationManagerAttributes
    {
        public bool? IsAdminOnly; // true: only admins can edit; false: everyone can edit
    }
}
