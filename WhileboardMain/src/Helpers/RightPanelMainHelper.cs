/*
 * Reuses GambitMainHelper's file-based argument passing and process launch unchanged.
 */
using SinSam.Lib.WPF.Helpers;
using System.Web;
using System.Windows;
using System.Security.Authentication;
using Newtonsoft.Json.Linq;
using WebSocket4Net;
using Newtonsoft.Json;
using System.Windows.Threading;
namespace WhileboardMain.Helpers
{
    public class RightPanelMainHelper : GambitMainHelper
    {
    }
}
