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
        protected HttpClient CreateClient(string token)
        {
            var client = new HttpClient { BaseAddress = new Uri(Settings.ApiUrl) };
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return client;
        }

        protected Task<HttpResponseMessage> PostAsync(string path, object row, string token)
        {
            return CreateClient(token).PostAsync(path, new StringContent(JsonConvert.SerializeObject(row), Encoding.UTF8, "application/json"));
        }

        /// <summary>
        /// Throws on a refused call; the message names the status code, e.g. 401.
        /// </summary>
        protected async Task<T> GetAsync<T>(string path, string token)
        {
            var response = await CreateClient(token).GetAsync(path);
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Gives back the name the server stored the file under, or null when it was refused.
        /// </summary>
        public async Task<string> UploadFile(FileData file, string token)
        {
            var content = new MultipartFormDataContent { { new ByteArrayContent(file.DataArray), "file", file.FileName } };
            var response = await CreateClient(token).PostAsync("api/File/Upload", content);
            return response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync()) : null;
        }
    }
}
