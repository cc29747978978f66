/*
 * Adds to MyNamedPipeServer an enum of five message kinds, valued 0 to 4 in order.
 */
namespace WhileboardMain.Helpers
{
    internal class InteractPageClient : MyNamedPipeServer
    {
        internal enum TypeEnum
        {
            ServerLoaded,
            BrowserClicked,
            ShowImage,
            ShowToast,
            UpdateNewCount
        }
    }
}
