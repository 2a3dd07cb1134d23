namespace CommonProc
{
    /// <summary>
    /// Shared state of the tuning pass. set_function clears Dr_DB whenever the mode turns on or
    /// off, so nothing left from the previous mode is reused.
    /// </summary>
    public static class DrDB
    {
        public static object Dr_DB;
    }
}
