/*
 * Adds to MyNamedPipeServer an enum of five message kinds, valued 0 to 4 in order.
 */
namespace WhileboardMain.Helpers
{
    internal class InteractPageServer : MyNamedPipeServer
    {
        internal enum TypeEnum
        {
            ShowWindow,
            HideWindow,
            ClientHosted,
            EnabledChanged,
            PositionChanged,
        }
    }
}
