using Microsoft.Extensions.Configuration;
using QuaviNia.TaldeTia.Site.File;
using QuaviNia.TaldeTia.Site.File.Admin.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Modularity;

namespace QuaviNia.TaldeTia.FileSystem
{
    public class FileSystemApplicationModule : AbpModule
    {
    }
}

namespace QuaviNia.TaldeTia.FileSystem.File
{
    /// <summary>
    /// An uploaded file. Written by the file system part of the platform.
    /// </summary>
    public class Files : Entity<Guid>
    {
        public string Title { get; set; }

        public string Url { get; set; }
    }

    public interface IFilesRepository : IRepository<Files, Guid>
    {
    }

    /// <summary>
    /// Keeps uploaded files under the folder of the setting FileServer:Folder; they are reached at
    /// the setting FileServer:Url followed by the file's path.
    /// </summary>
    public class FileServersAdminAppService : ApplicationService, IFileServersAdminAppService
    {
        private readonly IConfiguration _configuration;

        public FileServersAdminAppService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public async Task<UploadFileResponse> UploadFileByte(UploadFileByteRequest input)
        {
            var path = System.IO.Path.Combine(_configuration["FileServer:Folder"], input.FilePath);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            await System.IO.File.WriteAllBytesAsync(path, input.Data).ConfigureAwait(false);
            return new UploadFileResponse
            {
                FileServerUrl = _configuration["FileServer:Url"],
                FileName = input.FilePath
            };
        }
    }
}
