// Stand-in for the Plugin.FileUploader package (not served here): posts a file as
// multipart/form-data through HttpClient and hands back the reply's body as Message.
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.FileUploader.Abstractions;

namespace Plugin.FileUploader.Abstractions
{
    public class FilePathItem
    {
        public FilePathItem(string fieldName, string path)
        {
            FieldName = fieldName;
            Path = path;
        }

        public string FieldName { get; }
        public string Path { get; }
    }

    public class FileUploadResponse
    {
        public FileUploadResponse(string message) => Message = message;

        public string Message { get; }
    }
}

namespace Plugin.FileUploader
{
    public class CrossFileUploader
    {
        public static CrossFileUploader Current { get; } = new CrossFileUploader();

        static readonly HttpClient http = new HttpClient();

        public async Task<FileUploadResponse> UploadFileAsync(string url, FilePathItem fileItem, IDictionary<string, string> headers, IDictionary<string, string> parameters)
        {
            using (var content = new MultipartFormDataContent())
            using (var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content })
            {
                foreach (var parameter in parameters)
                    content.Add(new StringContent(parameter.Value), parameter.Key);
                content.Add(new ByteArrayContent(File.ReadAllBytes(fileItem.Path)), fileItem.FieldName, Path.GetFileName(fileItem.Path));
                foreach (var header in headers)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                var response = await http.SendAsync(request);
                return new FileUploadResponse(await response.Content.ReadAsStringAsync());
            }
        }
    }
}
