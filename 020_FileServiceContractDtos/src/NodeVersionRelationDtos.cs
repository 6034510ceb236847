using System;

namespace FileService.Contract.Dtos
{
	/// <summary>
	/// Links two node versions; Type names the direction, such as graphic project to export.
	/// </summary>
	public class VersionRelationResponseDto
	{
		public Guid Id { get; set; }
		public NodeVersionRelationType Type { get; set; }
		/// <summary>
		/// Version on the source side of the relation named by Type.
		/// </summary>
		public VersionInfoResponseDto NodeVersionInfo { get; set; }
		public VersionInfoResponseDto RelatedNodeVersionInfo { get; set; }
	}

	public class VersionRelationPostDto
	{
		// The parent node version ID will be given in the query string.
		public Guid RelatedNodeVersionId { get; set; }
		public NodeVersionRelationType Type { get; set; }
	}
}
