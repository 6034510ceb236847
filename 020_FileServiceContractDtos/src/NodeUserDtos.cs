/*
 * Shapes for a user's permission on a node. The response pairs node, user and permission with a
 * concurrency token, while the patch carries only the permission and token.
 */
using EvveTra.Infrastructure.Http.Core;
using System;

namespace FileService.Contract.Dtos
{
	public class NodeUserResponseDto : IConcurrency
	{
		public Guid NodeId { get; set; }
		public Guid UserId { get; set; }
		public virtual NodePermission Permission { get; set; }
		public string Concurrency { get; set; }
	}

	// Can be used as POST
	public class NodeUserPostDto
	{
		public Guid UserId { get; set; }
		public virtual NodePermission Permission { get; set; }
	}

	// Can be used as PATCH -- UPDATE
	public class NodeUserPatchDto : IConcurrency
	{
		public virtual NodePermission Permission { get; set; }
		public string? Concurrency { get; set; }
	}
}
