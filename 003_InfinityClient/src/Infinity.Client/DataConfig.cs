namespace Infinity.Client
{
    /// <summary>
    /// Values a new item starts with.
    /// </summary>
    public static class DataConfig
    {
        public const string Ifb_BackgroundColour_Default = null;
        public const string Ifb_ForegroundColour_Default = null;
        public const int Ifb_Proirity1Dim_Default = 0;
        public const int Ifb_Proirity2Dim_Default = 0;
        public const int Ifb_Proirity3Dim_Default = 0;
        public const int Ifb_Proirity4Dim_Default = 0;
    }
}
