using Newtonsoft.Json;

namespace SolvoZa.Login.Model.Json
{
    /// <summary>
    /// Slider-captcha payload: a base image plus a sliding piece.
    /// </summary>
    class ValidateImage
    {
        /// <summary>
        /// y 轴格式
        /// </summary>
        [JsonProperty("y_address")]
        public int Y_Address { get; set; }

        /// <summary>
        /// 基础图片
        /// </summary>
        [JsonProperty("ori_copy_image")]
        public string OriCopyImage { get; set; }

        /// <summary>
        /// 滑动图片
        /// </summary>
        [JsonProperty("new_image")]
        public string NewImage { get; set; }

        /// <summary>
        /// 验证码Id
        /// </summary>
        [JsonProperty("valida_id")]
        public string ValidateId { get; set; }
    }
}
