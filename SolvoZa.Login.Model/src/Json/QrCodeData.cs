/*
 * Carries one QR-code payload that Newtonsoft.Json fills from the JSON keys ky, authQRCodeBase64
 * and expiredSeconds.
 */
using Newtonsoft.Json;

namespace SolvoZa.Login.Model.Json
{
    class QrCodeData
    {
        [JsonProperty("ky")]
        public string Ky { get; set; }

        [JsonProperty("authQRCodeBase64")]
        public string AuthQRCodeBase64 { get; set; }

        [JsonProperty("expiredSeconds")]
        public int ExpiredSeconds { get; set; }
    }
}
