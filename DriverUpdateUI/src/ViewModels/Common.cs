namespace DriverUpdateUI.ViewModels
{
    public static class Common
    {
        /// <summary>
        /// The localised name of a driver type such as "GRAPHICS" (resource DriverType_{type}); a
        /// type without a resource is shown as it is.
        /// </summary>
        public static string GetTranslatedType(string type)
        {
            var translated = GetLocalisedValue("DriverUpdateUI:Resources:DriverType_" + type);
            return string.IsNullOrEmpty(translated) ? type : translated;
        }

        public static string GetLocalisedValue(string key)
        {
            return StatusExtensions.GetUIString(key);
        }
    }
}
