namespace ZendeNo.InterOp._FENDELOR
{
    /// <summary>
    /// Keywords of the construction file names.
    /// </summary>
    public static class KnownConstants
    {
        /// <summary>The part keyword of a full-arch model.</summary>
        public const string FULLARCH = "full-arch";

        /// <summary>The teeth segment of a full-arch part, e.g. "_tupperfullarch" or "_tlowerfullarch".</summary>
        public const string FULLARCH_KEYWORD = "fullarch";

        public const string EXT_UPPER_FULLARCH = "upper" + FULLARCH_KEYWORD;
    }
}
