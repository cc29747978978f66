using WhileboardMain.Helpers;

namespace WhileboardMain.Enums
{
    /// <summary>
    /// Message type codes exchanged with the host over the named pipe: the sent ones are
    /// InteractPageClient's, the received ones InteractPageServer's, so the numbers match the peer.
    /// </summary>
    internal enum MessageType
    {
        // 发送给主程序
        STARTUP = (int)InteractPageClient.TypeEnum.ServerLoaded,
        NPC_WATERMARK_CLICK = (int)InteractPageClient.TypeEnum.BrowserClicked,
        SHOW_IMAGE = (int)InteractPageClient.TypeEnum.ShowImage,
        SHOW_TIP = (int)InteractPageClient.TypeEnum.ShowToast,
        SET_NEWCOOUNT = (int)InteractPageClient.TypeEnum.UpdateNewCount,

        // 主程序发来
        SHOW = (int)InteractPageServer.TypeEnum.ShowWindow,
        HIDE = (int)InteractPageServer.TypeEnum.HideWindow,
        DISABLE = (int)InteractPageServer.TypeEnum.EnabledChanged,
        SETPOSTION = (int)InteractPageServer.TypeEnum.PositionChanged,
    }
}
