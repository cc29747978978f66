/*
 * Generic JSON envelope mapped from isok, msg, code and dataObj, where T chooses the type that
 * dataObj is deserialized into.
 */
using Newtonsoft.Json;

namespace SolvoZa.Login.Model.Json
{
    class Response<T>
    {
        [JsonProperty("isok")]
        public bool IsOk { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("dataObj")]
        public T DataObj { get; set; }
    }
}
