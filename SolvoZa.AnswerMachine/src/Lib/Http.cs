/*
 * Sends every request through one shared HttpClient. PostAsync posts the JSON as UTF-8
 * application/json and disposes the request body and the response. It returns the body text only
 * for a success status; otherwise EnsureSuccessStatusCode throws.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace SolvoZa.AnswerMachine.Lib
{
    /// <summary>
    /// 接口请求
    /// </summary>
    static class Http
    {
        private static readonly HttpClient m_Client = new HttpClient();

        /// <summary>
        /// POST 一段 JSON，返回应答文本；网络错误或非成功状态码时抛出异常
        /// </summary>
        /// <param name="url">地址</param>
        /// <param name="json">请求内容</param>
        /// <returns>应答文本</returns>
        public static async Task<string> PostAsync(string url, string json)
        {
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            using (var response = await m_Client.PostAsync(url, content))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }
    }
}
