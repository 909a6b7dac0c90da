using Newtonsoft.Json;
using Plugin.FilePicker.Abstractions;
using Solmedex.Helpers;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Solmedex.Services
{
    /// <summary>
    /// Calls the web API at Settings.ApiUrl, signed in by the token as Bearer.
    /// </summary>
    public class ApiBase
    {
        /// <summary>
        /// One client for all calls, so that they share its connections.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        protected Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, HttpContent content, string token)
        {
            var request = new HttpRequestMessage(method, new Uri(new Uri(Settings.ApiUrl), path)) { Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return Client.SendAsync(request);
        }

        protected Task<HttpResponseMessage> PostAsync(string path, object row, string token)
        {
            return SendAsync(HttpMethod.Post, path, new StringContent(JsonConvert.SerializeObject(row), Encoding.UTF8, "application/json"), token);
        }

        /// <summary>
        /// Throws on a refused call; the message names the status code, e.g. 401.
        /// </summary>
        protected async Task<T> GetAsync<T>(string path, string token)
        {
            var response = await SendAsync(HttpMethod.Get, path, null, token);
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Gives back the name the server stored the file under, or null when it was refused.
        /// </summary>
        public async Task<string> UploadFile(FileData file, string token)
        {
            var content = new MultipartFormDataContent { { new ByteArrayContent(file.DataArray), "file", file.FileName } };
            var response = await SendAsync(HttpMethod.Post, "api/File/Upload", content, token);
            return response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync()) : null;
        }
    }
}
