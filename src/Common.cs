namespace ASCOM.QUANETIX
{
    /// <summary>
    /// The settings in force, shared by the driver, its setup dialog and the quick-settings
    /// window.
    /// </summary>
    public static class Common
    {
        public static byte C_Gain;
        public static byte C_Offset;
        /// <summary>0 normal, 1 high, 2 slow.</summary>
        public static byte C_ReadoutSpeed;
        /// <summary>Set when the quick-settings window changes a value, until it is saved.</summary>
        public static bool FastSettingChanged;
    }
}
