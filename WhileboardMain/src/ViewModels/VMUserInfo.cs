using Newtonsoft.Json;
using SinSam.Lib.WPF.Models;

namespace WhileboardMain.ViewModels
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class VMUserInfo : ObservableObject
    {
        /// <summary>
        /// 互动广场URL
        /// </summary>
        [JsonProperty("InteractPage")]
        public string InteractPage { get; internal set; }
        /// <summary>
        /// 用户UID,加密（唯一大数字）
        /// </summary>
        [JsonProperty("UserId")]
        public string UserId { get; internal set; }
        /// <summary>
        /// 用户昵称
        /// </summary>
        [JsonProperty("nickname")]
        public string NickName { get; internal set; }
        /// <summary>
        /// 【判断】直播ID
        /// </summary>
        [JsonProperty("zbid")]
        public string LiveRoomId { get; internal set; }
        /// <summary>
        /// 话题ID
        /// </summary>
        [JsonProperty("tpid")]
        public string GambitId { get; internal set; }
        /// <summary>
        /// 话题名称
        /// </summary>
        [JsonProperty("title")]
        public string GambitName { get; internal set; }
        /// <summary>
        /// 用户头像
        /// </summary>
        [JsonProperty("headimgurl")]
        public string UserFace { get; internal set; }
        /// <summary>
        /// 唯一字符
        /// </summary>
        [JsonProperty("keyword")]
        internal string Keyword { get; set; }
        /// <summary>
        /// 推流地址
        /// </summary>
        [JsonProperty("rtmp")]
        internal string PushStreamUrl { get; set; }
        /// <summary>
        /// 直播间WebSocket服务器
        /// </summary>
        [JsonProperty("wsurl")]
        internal string InteractPageWSUrl { get; set; }
        /// <summary>
        /// 直播开始时间
        /// </summary>
        [JsonProperty("starttime")]
        internal string StartTime { get; set; }
        /// <summary>
        /// 直播结束时间
        /// </summary>
        [JsonProperty("endtime")]
        internal string EndTime { get; set; }
        /// <summary>
        /// 父进程ID
        /// </summary>
        [JsonProperty("ParentProcessId")]
        internal int ParentProcessId { get; set; }
        /// <summary>
        /// 本程序监听PipeServer的PipeName
        /// </summary>
        [JsonProperty("NamedPipeServerName")]
        internal string NamedPipeServerName { get; set; }
        /// <summary>
        /// 主程序监听负责聊天窗口的PipeServer的PipeName
        /// </summary>
        [JsonProperty("NamedPipeClientName")]
        internal string NamedPipeClientName { get; set; }
        /// <summary>
        /// 【认证】会话ID
        /// </summary>
        [JsonProperty("sid")]
        internal string Sid { get; set; }
        /// <summary>
        /// 【认证】参数加密
        /// </summary>
        [JsonProperty("signSrc")]
        internal string SignSrc { get; set; }
        /// <summary>
        /// 【模式】PC直播主播从助教进入的模式
        /// </summary>
        [JsonProperty("userType")]
        internal string UserType { get; set; }
    }
}
