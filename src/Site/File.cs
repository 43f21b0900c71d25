/*
 * Declares the upload service contract with its request and response. The file system module's
 * implementation writes Data to FilePath under its configured folder and answers with the server
 * URL and that same path.
 */
using QuaviNia.TaldeTia.Site.File.Admin.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.TaldeTia.Site.File
{
    public interface IFileServersAdminAppService : IApplicationService
    {
        /// <summary>
        /// Stores the bytes at FilePath on the file server.
        /// </summary>
        Task<UploadFileResponse> UploadFileByte(UploadFileByteRequest input);
    }
}

namespace QuaviNia.TaldeTia.Site.File.Admin.Dtos
{
    public class UploadFileByteRequest
    {
        public byte[] Data { get; set; }

        public string FilePath { get; set; }
    }

    public class UploadFileResponse
    {
        public string FileServerUrl { get; set; }

        public string FileName { get; set; }
    }
}
