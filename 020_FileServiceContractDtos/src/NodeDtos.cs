/*
 * Request and response shapes for file-system nodes. A response carries the full node with its
 * user permissions and concurrency token. A post creates a node under an optional parent, and a
 * patch changes its parent, name or extension.
 */
using EvveTra.Infrastructure.Http.Core;
using System;
using System.Collections.Generic;

namespace FileService.Contract.Dtos
{
	public class NodeResponseDto : IConcurrency
	{
		public Guid Id { get; set; }
		public NodeType Type { get; set; }
		public string Name { get; set; }
		public string? Extension { get; set; }
		public bool Deleted { get; set; }
		public int CurrentVersion { get; set; }
		public StorageStrategy LastStorageStrategy { get; set; }
		public Guid? ParentId { get; set; } // Root node if ParentId is null
		public DateTime CreatedDate { get; set; }
		public DateTime UpdatedDate { get; set; }
		public IEnumerable<NodeUserResponseDto> Users { get; set; }
		public string Concurrency { get; set; }
		public Guid? CreatedByUserId { get; set; }
		public Guid? UpdatedByUserId { get; set; }
	}

	public class NodePostDto
	{
		public NodeType Type { get; set; }
		public Guid? ParentId { get; set; } // Root node if ParentId is null
		public string Name { get; set; }
		public string? Extension { get; set; }
	}

	public class NodePatchDto : IConcurrency
	{
		public Guid? ParentId { get; set; } // Root node if ParentId is null -- MOVE
		public string? Name { get; set; }
		public string? Extension { get; set; }
		public string? Concurrency { get; set; }
	}

	public class NodeResponsePathDto
	{
		public Guid NodeId { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// Each link points to the one above it, so the full path is read by following Parent until
		/// it is null.
		/// </summary>
		public NodeResponsePathDto? Parent { get; set; }
	}
}
