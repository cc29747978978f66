/*
 * Defines the JSON envelope for websocket messages. WebsocketBase carries the common aid, bid,
 * gid, category, type, sign and timestamp fields. WebsocketInputData adds sid, uid, user info,
 * extra, headers and params, while WebsocketOutputData adds level, target and uid and sid lists.
 * AnswerRequest builds on the input form and AnswerStatusResponse on the output form, each adding
 * its own "data" member. WebsocketBaseUserInfo and WebsocketBaseExtraProp declare no properties,
 * so they serialize as empty objects, and any fields inside them are dropped when deserializing.
 */
using Newtonsoft.Json;

namespace SolvoZa.AnswerMachine.Model.Json
{
    class WebsocketBaseUserInfo
    {

    }

    class WebsocketBaseExtraProp
    {

    }

    class WebsocketBaseExtra
    {
        [JsonProperty("extraProp")]
        public WebsocketBaseExtraProp ExtraProp { get; set; }
    }

    class WebsocketBaseHeaders
    {
        [JsonProperty("headerProp")]
        public string HeaderProp { get; set; }
    }

    class WebsocketBaseParams
    {
        [JsonProperty("paramProp")]
        public string ParamProp { get; set; }
    }

    class WebsocketBase
    {
        [JsonProperty("aid")]
        public string Aid { get; set; }

        [JsonProperty("bid")]
        public string Bid { get; set; }

        [JsonProperty("gid")]
        public string Gid { get; set; }

        [JsonProperty("category")]
        public int Category { get; set; }

        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("sign")]
        public string Sign { get; set; }

        /// <summary>
        /// Timestamp is a 32-bit int, so a JSON value outside the Int32 range fails
        /// deserialization.
        /// </summary>
        [JsonProperty("timestamp")]
        public int Timestamp { get; set; }
    }

    class WebsocketInputData : WebsocketBase
    {
        [JsonProperty("sid")]
        public string Sid { get; set; }

        [JsonProperty("uid")]
        public string Uid { get; set; }

        [JsonProperty("user_info")]
        public WebsocketBaseUserInfo UserInfo { get; set; }

        [JsonProperty("extra")]
        public WebsocketBaseExtra Extra { get; set; }

        [JsonProperty("headers")]
        public WebsocketBaseHeaders Headers { get; set; }

        [JsonProperty("params")]
        public WebsocketBaseParams Params { get; set; }
    }

    class WebsocketOutputData : WebsocketBase
    {
        [JsonProperty("level")]
        public int Level
        {
            get; set;
        }

        [JsonProperty("target")]
        public int Target { get; set; }

        [JsonProperty("uids")]
        public System.Collections.Generic.List<string> Uids { get; set; }

        [JsonProperty("sids")]
        public System.Collections.Generic.List<string> Sids { get; set; }
    }
}
