/*
 * Shapes for numbered versions of a node, and a combined view of one version with its node's
 * identity and path. A version post carries the node's concurrency token rather than a version
 * token. The patch edits only the description.
 */
using EvveTra.Infrastructure.Http.Core;
using System;

namespace FileService.Contract.Dtos
{
	public class VersionResponseDto : IConcurrency
	{
		public Guid Id { get; set; }
		public Guid NodeId { get; set; }
		public int Version { get; set; }
		public DateTime CreatedDate { get; set; }
		public string? Description { get; set; }
		public string Concurrency { get; set; }
		public Guid? CreatedByUserId { get; set; }
	}

	public class VersionPostDto
	{
		// The response's createdByUserId will be equal to HttpContext.Current.UserId (session).
		public string? Description { get; set; }
		public string NodeConcurrency { get; set; }
	}

	public class VersionPatchDto : IConcurrency
	{
		public string? Description { get; set; }
		public string? Concurrency { get; set; }
	}

	// Used in VersionRelation and VersionTag GETs
	public class VersionInfoResponseDto
	{
		// From NodeVersion
		public Guid VersionId { get; set; } // Id
		public int Version { get; set; }
		public DateTime CreatedDate { get; set; }
		public string? Description { get; set; }

		// From Node
		public Guid NodeId { get; set; }
		public NodeType Type { get; set; }
		public string Name { get; set; }
		public string? Extension { get; set; }
		/// <summary>
		/// The path is given as a chain of links joined through Parent.
		/// </summary>
		public NodeResponsePathDto NodePath { get; set; }
	}
}
