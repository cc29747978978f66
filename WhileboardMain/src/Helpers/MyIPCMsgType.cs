namespace WhileboardMain.Helpers
{
    /// <summary>
    /// Message type codes sent to the host besides MessageType's.
    /// </summary>
    internal static class MyIPCMsgType
    {
        /// <summary>
        /// The host shows the text in a message box, then ends the process. It follows the last
        /// sent code, UpdateNewCount.
        /// </summary>
        internal const int ShowMsgBoxAndExitProcess = (int)InteractPageClient.TypeEnum.UpdateNewCount + 1;
    }
}
