// Stand-in for the file service (the cloud storage of the Studio's projects) that 019
// FileService.Client calls: nodes, node users, contents, versions, version relations and
// version tags. It keeps everything it is sent in memory while it runs and listens on the
// localhost entry of FileServiceBaseUrls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Http.Core;
using EvveTra.Stubs;
using FileService.Client;
using FileService.Contract.Dtos;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace FileService.Stub
{
    public static class FileServiceStub
    {
        public static WebApplication Create()
        {
            return new FileStore().CreateApp(FileServiceBaseUrls.GetBaseUrl(TargetEnvironment.Development));
        }
    }

    internal class FileStore : StubStore
    {
        private class StoredNode
        {
            public NodeResponseDto Node;
            public List<NodeUserResponseDto> Users = new List<NodeUserResponseDto>();
            public List<StoredVersion> Versions = new List<StoredVersion>();
            public byte[] Unversioned;
            public int LastVersion;
        }

        private class StoredVersion
        {
            public VersionResponseDto Version;
            public byte[] Content;
        }

        private class Relation
        {
            public Guid Id;
            public Guid VersionId;
            public Guid RelatedVersionId;
            public NodeVersionRelationType Type;
        }

        private class Tag
        {
            public Guid Id;
            public Guid VersionId;
            public string Name;
            public string Type;
        }

        private readonly Dictionary<Guid, StoredNode> _nodes = new Dictionary<Guid, StoredNode>();
        private readonly Dictionary<Guid, Relation> _relations = new Dictionary<Guid, Relation>();
        private readonly Dictionary<Guid, Tag> _tags = new Dictionary<Guid, Tag>();

        public override void Map(WebApplication app)
        {
            const string node = "api/nodes/{id:guid}";
            app.MapGet("api/nodes", (HttpRequest r) => Locked(() => ListNodes(r, false)));
            app.MapGet("api/nodes/deleted", (HttpRequest r) => Locked(() => ListNodes(r, true)));
            app.MapGet(node, (Guid id) => Locked(() => WithNode(id, n => Results.Ok(Copy(n)))));
            app.MapPost("api/nodes", (NodePostDto dto, HttpRequest r) => Locked(() => AddNode(dto, StubHttp.UserId(r))));
            app.MapPatch(node, (Guid id, NodePatchDto dto, HttpRequest r) => Locked(() => WithNode(id, n => UpdateNode(n, dto, StubHttp.UserId(r)))));
            app.MapDelete(node, (Guid id, HttpRequest r) => Locked(() => WithNode(id, n => DeleteNode(n, Flag(r, "hardDeleteWithContentAndReferences")))));
            app.MapGet(node + "/path", (Guid id) => Locked(() => WithNode(id, n => n.Node.ParentId == null ? Results.NotFound() : Results.Ok(PathFrom(n.Node.ParentId)))));

            app.MapGet(node + "/users", (Guid id) => Locked(() => WithNode(id, n => Results.Ok(n.Users.ToList()))));
            app.MapGet(node + "/users/{userId:guid}", (Guid id, Guid userId) => Locked(() => WithNodeUser(id, userId, (n, u) => Results.Ok(u))));
            app.MapPost(node + "/users", (Guid id, NodeUserPostDto dto) => Locked(() => WithNode(id, n => AddNodeUser(n, dto))));
            app.MapPatch(node + "/users/{userId:guid}", (Guid id, Guid userId, NodeUserPatchDto dto) => Locked(() => WithNodeUser(id, userId, (n, u) => UpdateNodeUser(u, dto))));
            app.MapDelete(node + "/users/{userId:guid}", (Guid id, Guid userId) => Locked(() => WithNodeUser(id, userId, (n, u) => { n.Users.Remove(u); return Results.NoContent(); })));

            app.MapGet(node + "/contents", (Guid id, HttpRequest r) => Locked(() => WithNode(id, n => GetContent(n, r))));
            app.MapPost(node + "/contents", async (Guid id, HttpRequest r) =>
            {
                var form = await r.ReadFormAsync();
                var file = form.Files["file"];
                if (file == null)
                {
                    return Results.BadRequest();
                }
                using var buffer = new MemoryStream();
                await file.CopyToAsync(buffer);
                return Locked(() => WithNode(id, n => SetContent(n, buffer.ToArray(), r)));
            });
            app.MapDelete(node + "/contents", (Guid id, HttpRequest r) => Locked(() => WithNode(id, n => DeleteContent(n, r))));

            app.MapGet(node + "/versions", (Guid id) => Locked(() => WithNode(id, n => Results.Ok(n.Versions.Select(v => v.Version).ToList()))));
            app.MapGet(node + "/versions/{key}", (Guid id, string key) => Locked(() => WithNode(id, n =>
            {
                var version = n.Versions.FirstOrDefault(v => Guid.TryParse(key, out var versionId) ? v.Version.Id == versionId : v.Version.Version.ToString() == key);
                return version == null ? Results.NotFound() : Results.Ok(version.Version);
            })));
            app.MapPost(node + "/versions", (Guid id, VersionPostDto dto, HttpRequest r) => Locked(() => WithNode(id, n => AddVersion(n, dto, StubHttp.UserId(r)))));
            app.MapPatch(node + "/versions/{versionId:guid}", (Guid id, Guid versionId, VersionPatchDto dto) => Locked(() => WithVersion(id, versionId, (n, v) => UpdateVersion(v, dto))));
            app.MapDelete(node + "/versions/{versionId:guid}", (Guid id, Guid versionId) => Locked(() => WithVersion(id, versionId, (n, v) => { RemoveVersion(n, v); return Results.NoContent(); })));

            const string relations = node + "/versions/{versionId:guid}/relations";
            app.MapGet(relations, (Guid id, Guid versionId) => Locked(() => WithVersion(id, versionId, (n, v) =>
                Results.Ok(_relations.Values.Where(x => x.VersionId == versionId).Select(ToDto).ToList()))));
            app.MapPost(relations, (Guid id, Guid versionId, VersionRelationPostDto dto) => Locked(() => WithVersion(id, versionId, (n, v) => AddRelation(versionId, dto))));
            app.MapGet(relations + "/{relationId:guid}", (Guid id, Guid versionId, Guid relationId) => Locked(() => WithRelation(versionId, relationId, x => Results.Ok(ToDto(x)))));
            app.MapDelete(relations + "/{relationId:guid}", (Guid id, Guid versionId, Guid relationId) => Locked(() => WithRelation(versionId, relationId, x => { _relations.Remove(x.Id); return Results.NoContent(); })));

            app.MapPost("api/nodeversiontags", (VersionTagPostDto dto) => Locked(() => AddTag(dto)));
            app.MapGet("api/nodeversiontags", (HttpRequest r) => Locked(() => Results.Ok(_tags.Values
                .Where(t => string.Equals(t.Name, Query(r, "name"), StringComparison.OrdinalIgnoreCase))
                .Where(t => string.IsNullOrEmpty(Query(r, "type")) || t.Type == Query(r, "type"))
                .Select(ToDto).ToList())));
            app.MapGet("api/nodeversiontags/{id:guid}", (Guid id) => Locked(() => _tags.TryGetValue(id, out var t) ? Results.Ok(ToDto(t)) : Results.NotFound()));
            app.MapDelete("api/nodeversiontags/{id:guid}", (Guid id) => Locked(() => _tags.Remove(id) ? Results.NoContent() : Results.NotFound()));
        }

        private IResult WithNode(Guid id, Func<StoredNode, IResult> handler)
        {
            return _nodes.TryGetValue(id, out var node) ? handler(node) : Results.NotFound();
        }

        private IResult WithNodeUser(Guid id, Guid userId, Func<StoredNode, NodeUserResponseDto, IResult> handler)
        {
            return WithNode(id, n =>
            {
                var user = n.Users.FirstOrDefault(u => u.UserId == userId);
                return user == null ? Results.NotFound() : handler(n, user);
            });
        }

        private IResult WithVersion(Guid id, Guid versionId, Func<StoredNode, StoredVersion, IResult> handler)
        {
            return WithNode(id, n =>
            {
                var version = n.Versions.FirstOrDefault(v => v.Version.Id == versionId);
                return version == null ? Results.NotFound() : handler(n, version);
            });
        }

        private IResult WithRelation(Guid versionId, Guid relationId, Func<Relation, IResult> handler)
        {
            return _relations.TryGetValue(relationId, out var relation) && relation.VersionId == versionId ? handler(relation) : Results.NotFound();
        }

        private static string Query(HttpRequest request, string key)
        {
            return request.Query[key].FirstOrDefault();
        }

        private static bool Flag(HttpRequest request, string key)
        {
            return bool.TryParse(Query(request, key), out var flag) && flag;
        }

        private static int? Number(HttpRequest request, string key)
        {
            return int.TryParse(Query(request, key), out var number) ? number : null;
        }

        /// <summary>
        /// Children of parentId (the root without it); with extension, parentnode or searchText and
        /// no parentId, a search through the whole tree (beneath the parent nodes, when given).
        /// </summary>
        private IResult ListNodes(HttpRequest request, bool deletedOnly)
        {
            var query = request.Query;
            IEnumerable<StoredNode> nodes = _nodes.Values;

            if (deletedOnly)
            {
                nodes = nodes.Where(n => n.Node.Deleted);
            }
            else
            {
                if (!Flag(request, "includeDeleted"))
                {
                    nodes = nodes.Where(n => !n.Node.Deleted);
                }

                Guid? parentId = Guid.TryParse(Query(request, "parentId"), out var parent) ? parent : null;
                var parentNodes = query["parentnode"].Select(p => Guid.Parse(p)).ToList();
                var extensions = query["extension"].ToList();
                var search = parentNodes.Any() || extensions.Any() || query.ContainsKey("searchText");
                if (parentId != null || !search)
                {
                    nodes = nodes.Where(n => n.Node.ParentId == parentId);
                }
                if (parentNodes.Any())
                {
                    nodes = nodes.Where(n => Ancestors(n).Any(parentNodes.Contains));
                }
                if (extensions.Any())
                {
                    nodes = nodes.Where(n => extensions.Contains(n.Node.Extension, StringComparer.OrdinalIgnoreCase));
                }

                var permissions = query["nodepermissions"].Select(int.Parse).ToList();
                if (permissions.Any())
                {
                    var user = StubHttp.UserId(request);
                    nodes = nodes.Where(n => permissions.Contains((int)(n.Users.FirstOrDefault(u => u.UserId == user)?.Permission ?? NodePermission.NotSet)));
                }
            }

            var types = query["nodetypes"].Select(int.Parse).ToList();
            if (types.Any())
            {
                nodes = nodes.Where(n => types.Contains((int)n.Node.Type));
            }

            var searchText = Query(request, "searchText");
            if (!string.IsNullOrEmpty(searchText))
            {
                nodes = nodes.Where(n => n.Node.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase));
            }

            return Results.Ok(Page(nodes.Select(Copy), request).ToList());
        }

        /// <summary>
        /// Sorts by "sort" (for example name+,updatedDate-) and returns page "page" (from 0) of
        /// "size" nodes; no size means all.
        /// </summary>
        private static IEnumerable<NodeResponseDto> Page(IEnumerable<NodeResponseDto> nodes, HttpRequest request)
        {
            var sort = Query(request, "sort");
            if (!string.IsNullOrEmpty(sort))
            {
                IOrderedEnumerable<NodeResponseDto> ordered = null;
                foreach (var setting in new PagingDto<NodeSortableProperty> { Sort = sort }.Sorting)
                {
                    Func<NodeResponseDto, object> key = setting.OrderBy switch
                    {
                        NodeSortableProperty.Name => n => n.Name,
                        NodeSortableProperty.Extension => n => n.Extension,
                        NodeSortableProperty.UpdatedDate => n => n.UpdatedDate,
                        _ => n => n.CreatedDate,
                    };
                    var descending = setting.Order == SortOrder.Descending;
                    ordered = ordered == null
                        ? (descending ? nodes.OrderByDescending(key) : nodes.OrderBy(key))
                        : (descending ? ordered.ThenByDescending(key) : ordered.ThenBy(key));
                }
                nodes = ordered;
            }

            var size = Number(request, "size") ?? 0;
            return size > 0 ? nodes.Skip((Number(request, "page") ?? 0) * size).Take(size) : nodes;
        }

        private IEnumerable<Guid> Ancestors(StoredNode node)
        {
            for (var id = node.Node.ParentId; id != null && _nodes.TryGetValue(id.Value, out var parent); id = parent.Node.ParentId)
            {
                yield return id.Value;
            }
        }

        private NodeResponsePathDto PathFrom(Guid? id)
        {
            return id != null && _nodes.TryGetValue(id.Value, out var node)
                ? new NodeResponsePathDto { NodeId = node.Node.Id, Name = node.Node.Name, Parent = PathFrom(node.Node.ParentId) }
                : null;
        }

        private static NodeResponseDto Copy(StoredNode stored)
        {
            var n = stored.Node;
            return new NodeResponseDto
            {
                Id = n.Id, Type = n.Type, Name = n.Name, Extension = n.Extension, Deleted = n.Deleted,
                CurrentVersion = n.CurrentVersion, LastStorageStrategy = n.LastStorageStrategy, ParentId = n.ParentId,
                CreatedDate = n.CreatedDate, UpdatedDate = n.UpdatedDate, Users = stored.Users.ToList(),
                Concurrency = n.Concurrency, CreatedByUserId = n.CreatedByUserId, UpdatedByUserId = n.UpdatedByUserId,
            };
        }

        private static void Touch(StoredNode stored, Guid? userId)
        {
            stored.Node.UpdatedDate = DateTime.UtcNow;
            stored.Node.UpdatedByUserId = userId;
            stored.Node.Concurrency = StubHttp.NewConcurrency();
        }

        private IResult AddNode(NodePostDto dto, Guid? userId)
        {
            if (string.IsNullOrEmpty(dto.Name) || dto.ParentId != null && !_nodes.ContainsKey(dto.ParentId.Value))
            {
                return Results.BadRequest();
            }

            var now = DateTime.UtcNow;
            var stored = new StoredNode
            {
                Node = new NodeResponseDto
                {
                    Id = Guid.NewGuid(), Type = dto.Type, Name = dto.Name, Extension = dto.Extension, ParentId = dto.ParentId,
                    CreatedDate = now, UpdatedDate = now, CreatedByUserId = userId, UpdatedByUserId = userId,
                    Concurrency = StubHttp.NewConcurrency(),
                }
            };
            // The creator manages what they create.
            if (userId != null)
            {
                stored.Users.Add(new NodeUserResponseDto { NodeId = stored.Node.Id, UserId = userId.Value, Permission = NodePermission.Manage, Concurrency = StubHttp.NewConcurrency() });
            }
            _nodes.Add(stored.Node.Id, stored);
            return Results.Ok(Copy(stored));
        }

        /// <summary>
        /// Takes ParentId as sent (null is the root: a move); a null name or extension keeps the old one.
        /// </summary>
        private IResult UpdateNode(StoredNode stored, NodePatchDto dto, Guid? userId)
        {
            if (dto.Concurrency != stored.Node.Concurrency)
            {
                return StubHttp.Conflict("node");
            }
            if (dto.ParentId != null && !_nodes.ContainsKey(dto.ParentId.Value))
            {
                return Results.BadRequest();
            }

            stored.Node.ParentId = dto.ParentId;
            stored.Node.Name = dto.Name ?? stored.Node.Name;
            stored.Node.Extension = dto.Extension ?? stored.Node.Extension;
            Touch(stored, userId);
            return Results.Ok(Copy(stored));
        }

        /// <summary>
        /// Marks the node deleted; a hard delete removes it with everything beneath it, their
        /// contents, versions, and the relations and tags of those versions.
        /// </summary>
        private IResult DeleteNode(StoredNode stored, bool hard)
        {
            if (!hard)
            {
                stored.Node.Deleted = true;
                stored.Node.Concurrency = StubHttp.NewConcurrency();
                return Results.NoContent();
            }

            var doomed = _nodes.Values.Where(n => n == stored || Ancestors(n).Contains(stored.Node.Id)).ToList();
            foreach (var node in doomed)
            {
                node.Versions.ToList().ForEach(v => RemoveVersion(node, v));
                _nodes.Remove(node.Node.Id);
            }
            return Results.NoContent();
        }

        private static IResult AddNodeUser(StoredNode stored, NodeUserPostDto dto)
        {
            if (stored.Users.Any(u => u.UserId == dto.UserId))
            {
                return StubHttp.Error(StatusCodes.Status409Conflict, "node-user-exists", "The user already has access to the node.");
            }

            var user = new NodeUserResponseDto { NodeId = stored.Node.Id, UserId = dto.UserId, Permission = dto.Permission, Concurrency = StubHttp.NewConcurrency() };
            stored.Users.Add(user);
            return Results.Ok(user);
        }

        private static IResult UpdateNodeUser(NodeUserResponseDto user, NodeUserPatchDto dto)
        {
            if (dto.Concurrency != user.Concurrency)
            {
                return StubHttp.Conflict("node user");
            }

            user.Permission = dto.Permission;
            user.Concurrency = StubHttp.NewConcurrency();
            return Results.Ok(user);
        }

        /// <summary>
        /// The given version; without one, the unversioned content when that strategy is asked
        /// for and held, else the latest version.
        /// </summary>
        private static IResult GetContent(StoredNode stored, HttpRequest request)
        {
            var version = Number(request, "version");
            byte[] content;
            if (version != null)
            {
                content = stored.Versions.FirstOrDefault(v => v.Version.Version == version)?.Content;
            }
            else if (Number(request, "storagestrategy") == (int)StorageStrategy.Unversioned && stored.Unversioned != null)
            {
                content = stored.Unversioned;
            }
            else
            {
                content = stored.Versions.LastOrDefault()?.Content ?? stored.Unversioned;
            }

            return content == null ? Results.NotFound() : Results.File(content, "application/octet-stream");
        }

        /// <summary>
        /// Versioned: the bytes become a new version. Unversioned: they replace the working
        /// content. With assureUnversionedIsVersioned, a working content already held is kept as a
        /// version first.
        /// </summary>
        private IResult SetContent(StoredNode stored, byte[] content, HttpRequest request)
        {
            var strategy = (StorageStrategy)(Number(request, "storagestrategy") ?? 0);
            if (strategy == StorageStrategy.NotSet)
            {
                return Results.BadRequest();
            }
            if (Query(request, "concurrency") != stored.Node.Concurrency)
            {
                return StubHttp.Conflict("node");
            }

            var userId = StubHttp.UserId(request);
            if (Flag(request, "assureUnversionedIsVersioned") && stored.Unversioned != null)
            {
                NewVersion(stored, stored.Unversioned, null, userId);
                stored.Unversioned = null;
            }
            if (strategy == StorageStrategy.Versioned)
            {
                NewVersion(stored, content, Query(request, "versionDescription"), userId);
            }
            else
            {
                stored.Unversioned = content;
            }

            stored.Node.LastStorageStrategy = strategy;
            Touch(stored, userId);
            return Results.Ok(Copy(stored));
        }

        /// <summary>
        /// Removes the given version; without one, the unversioned content, or for the versioned
        /// strategy the latest version.
        /// </summary>
        private IResult DeleteContent(StoredNode stored, HttpRequest request)
        {
            var number = Number(request, "version");
            var version = number != null
                ? stored.Versions.FirstOrDefault(v => v.Version.Version == number)
                : Number(request, "storagestrategy") == (int)StorageStrategy.Versioned ? stored.Versions.LastOrDefault() : null;

            if (version != null)
            {
                RemoveVersion(stored, version);
            }
            else if (number == null && stored.Unversioned != null)
            {
                stored.Unversioned = null;
            }
            else
            {
                return Results.NotFound();
            }

            stored.Node.Concurrency = StubHttp.NewConcurrency();
            return Results.NoContent();
        }

        private static StoredVersion NewVersion(StoredNode stored, byte[] content, string description, Guid? userId)
        {
            var version = new StoredVersion
            {
                Content = content,
                Version = new VersionResponseDto
                {
                    Id = Guid.NewGuid(), NodeId = stored.Node.Id, Version = ++stored.LastVersion, CreatedDate = DateTime.UtcNow,
                    Description = description, Concurrency = StubHttp.NewConcurrency(), CreatedByUserId = userId,
                }
            };
            stored.Versions.Add(version);
            stored.Node.CurrentVersion = version.Version.Version;
            return version;
        }

        /// <summary>
        /// A version of the working content, or else a copy of the latest version.
        /// </summary>
        private static IResult AddVersion(StoredNode stored, VersionPostDto dto, Guid? userId)
        {
            if (dto.NodeConcurrency != stored.Node.Concurrency)
            {
                return StubHttp.Conflict("node");
            }

            var version = NewVersion(stored, stored.Unversioned ?? stored.Versions.LastOrDefault()?.Content ?? Array.Empty<byte>(), dto.Description, userId);
            stored.Unversioned = null;
            Touch(stored, userId);
            return Results.Ok(version.Version);
        }

        private static IResult UpdateVersion(StoredVersion version, VersionPatchDto dto)
        {
            if (dto.Concurrency != version.Version.Concurrency)
            {
                return StubHttp.Conflict("version");
            }

            version.Version.Description = dto.Description;
            version.Version.Concurrency = StubHttp.NewConcurrency();
            return Results.Ok(version.Version);
        }

        private void RemoveVersion(StoredNode stored, StoredVersion version)
        {
            stored.Versions.Remove(version);
            stored.Node.CurrentVersion = stored.Versions.LastOrDefault()?.Version.Version ?? 0;
            var id = version.Version.Id;
            _relations.Values.Where(r => r.VersionId == id || r.RelatedVersionId == id).ToList().ForEach(r => _relations.Remove(r.Id));
            _tags.Values.Where(t => t.VersionId == id).ToList().ForEach(t => _tags.Remove(t.Id));
        }

        private (StoredNode Node, StoredVersion Version) FindVersion(Guid versionId)
        {
            return _nodes.Values.SelectMany(n => n.Versions.Select(v => (n, v))).FirstOrDefault(x => x.v.Version.Id == versionId);
        }

        private VersionInfoResponseDto Info(Guid versionId)
        {
            var (node, version) = FindVersion(versionId);
            return new VersionInfoResponseDto
            {
                VersionId = versionId, Version = version.Version.Version, CreatedDate = version.Version.CreatedDate, Description = version.Version.Description,
                NodeId = node.Node.Id, Type = node.Node.Type, Name = node.Node.Name, Extension = node.Node.Extension, NodePath = PathFrom(node.Node.ParentId),
            };
        }

        private IResult AddRelation(Guid versionId, VersionRelationPostDto dto)
        {
            if (FindVersion(dto.RelatedNodeVersionId).Node == null)
            {
                return Results.NotFound();
            }

            var relation = new Relation { Id = Guid.NewGuid(), VersionId = versionId, RelatedVersionId = dto.RelatedNodeVersionId, Type = dto.Type };
            _relations.Add(relation.Id, relation);
            return Results.Ok(ToDto(relation));
        }

        private VersionRelationResponseDto ToDto(Relation relation)
        {
            return new VersionRelationResponseDto { Id = relation.Id, Type = relation.Type, NodeVersionInfo = Info(relation.VersionId), RelatedNodeVersionInfo = Info(relation.RelatedVersionId) };
        }

        private IResult AddTag(VersionTagPostDto dto)
        {
            if (FindVersion(dto.NodeVersionId).Node == null)
            {
                return Results.NotFound();
            }

            var tag = new Tag { Id = Guid.NewGuid(), VersionId = dto.NodeVersionId, Name = dto.Name, Type = dto.Type };
            _tags.Add(tag.Id, tag);
            return Results.Ok(ToDto(tag));
        }

        private VersionTagResponseDto ToDto(Tag tag)
        {
            return new VersionTagResponseDto { Id = tag.Id, Name = tag.Name, Type = tag.Type, NodeVersionInfo = Info(tag.VersionId) };
        }
    }
}
