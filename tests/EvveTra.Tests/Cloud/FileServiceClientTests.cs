using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Core;
using EvveTra.Infrastructure.Http.Proxy;
using FileService.Client.Proxies;
using FileService.Contract.Dtos;
using Xunit;

namespace EvveTra.Tests.Cloud
{
    // The Studio's cloud projects through 019 against the file service stand-in.
    public class FileServiceClientTests : IClassFixture<FileServiceStandIn>
    {
        private readonly NodesApi _nodes;
        private readonly ContentsApi _contents;
        private readonly VersionsApi _versions;
        private readonly VersionTagsApi _tags;

        public FileServiceClientTests(FileServiceStandIn standIn)
        {
            var client = new HttpClient(new TokenConfiguration());
            _nodes = new NodesApi(client, TargetEnvironment.Development);
            _contents = new ContentsApi(client, TargetEnvironment.Development);
            _versions = new VersionsApi(client, TargetEnvironment.Development);
            _tags = new VersionTagsApi(client, TargetEnvironment.Development);
        }

        private Task<NodeResponseDto> Add(NodeType type, string name, Guid? parentId = null, string extension = null)
        {
            return _nodes.AddAsync(new NodePostDto { Type = type, Name = name, ParentId = parentId, Extension = extension }).Content();
        }

        private async Task<byte[]> Download(Guid nodeId, int? version = null)
        {
            using var stream = await (await _contents.GetContentAsync(nodeId, StorageStrategy.Versioned, version, returnWithFullContent: false)).Content();
            using var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer);
            return buffer.ToArray();
        }

        [Fact]
        public async Task BrowsesAFolderAndSearchesBeneathIt()
        {
            var yard = await Add(NodeType.Folder, "Yard " + Guid.NewGuid());
            var boats = await Add(NodeType.Folder, "Boats", yard.Id);
            var harbour = await Add(NodeType.File, "Harbour", boats.Id, "ebp");
            await Add(NodeType.File, "Notes", boats.Id, "txt");

            // Files of the folder, sorted by name descending, one per page.
            var page = await _nodes.GetAsync(boats.Id, nodeTypes: new[] { NodeType.File },
                paging: new PagingDto<NodeSortableProperty> { Size = 1, Sort = "name-" }).Content();
            Assert.Equal("Notes", Assert.Single(page).Name);

            var found = await _nodes.SearchAsync(new[] { "ebp" }, new[] { yard.Id }).Content();
            Assert.Equal(harbour.Id, Assert.Single(found).Id);

            var path = await _nodes.GetPathAsync(harbour.Id).Content();
            Assert.Equal(new[] { "Boats", yard.Name }, new[] { path.Name, path.Parent.Name });
        }

        [Fact]
        public async Task DeletesANodeSoftThenHard()
        {
            var node = await Add(NodeType.File, "Old " + Guid.NewGuid(), extension: "ebp");

            (await _nodes.DeleteAsync(node.Id)).EnsureSuccessStatusCode();
            Assert.Contains(node.Id, (await _nodes.GetDeletedAsync(searchText: node.Name).Content()).Select(n => n.Id));

            (await _nodes.DeleteAsync(node.Id, hardDeleteWithContentAndReferences: true)).EnsureSuccessStatusCode();
            var response = await _nodes.GetByIdAsync(node.Id);
            var error = await Assert.ThrowsAsync<CustomHttpRequestException>(() => response.Content());
            Assert.Equal(HttpStatusCode.NotFound, error.HttpResponse.StatusCode);
        }

        [Fact]
        public async Task UploadsAndDownloadsContentWithTheNodesConcurrencyToken()
        {
            var node = await Add(NodeType.File, "Schema", extension: "ebp");
            var bytes = new byte[] { 0x45, 0x42, 0x50, 0x00, 0xFF };

            var uploaded = await _contents.SetContentAsync(node.Id, bytes, StorageStrategy.Versioned, node.Concurrency, "first").Content();
            Assert.Equal(1, uploaded.CurrentVersion);
            Assert.Equal(bytes, await Download(node.Id));

            // The token of before the upload is stale now.
            var stale = await _contents.SetContentAsync(node.Id, bytes, StorageStrategy.Versioned, node.Concurrency);
            Assert.Equal(HttpStatusCode.Conflict, stale.StatusCode);
            Assert.Throws<CustomHttpRequestException>(() => stale.EnsureSuccessStatusCode());
        }

        [Fact]
        public async Task KeepsVersionsAndTagsThem()
        {
            var node = await Add(NodeType.File, "Schema", extension: "ebp");
            node = await _contents.SetContentAsync(node.Id, new byte[] { 1 }, StorageStrategy.Versioned, node.Concurrency, "first").Content();
            await _contents.SetContentAsync(node.Id, new byte[] { 2 }, StorageStrategy.Versioned, node.Concurrency, "second").Content();

            Assert.Equal(new[] { 1, 2 }, (await _versions.GetAsync(node.Id).Content()).Select(v => v.Version));
            var second = await _versions.GetByVersionAsync(node.Id, 2).Content();
            Assert.Equal("second", second.Description);
            Assert.Equal(new byte[] { 1 }, await Download(node.Id, 1));

            var tag = await _tags.AddAsync(new VersionTagPostDto { NodeVersionId = second.Id, Name = "release " + Guid.NewGuid(), Type = "firmware" }).Content();
            var tagged = Assert.Single(await _tags.SearchAsync(tag.Name, "firmware").Content());
            Assert.Equal((node.Id, 2), (tagged.NodeVersionInfo.NodeId, tagged.NodeVersionInfo.Version));

            (await _tags.DeleteAsync(tag.Id)).EnsureSuccessStatusCode();
            Assert.Empty(await _tags.SearchAsync(tag.Name).Content());
        }
    }
}
