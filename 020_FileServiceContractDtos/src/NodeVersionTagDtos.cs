using System;

namespace FileService.Contract.Dtos
{
	/// <summary>
	/// Type is free text here, not an enum, so callers agree on its values.
	/// </summary>
	public class VersionTagResponseDto
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
		public VersionInfoResponseDto NodeVersionInfo { get; set; }
	}

	public class VersionTagPostDto
	{
		// NodeId (parent node) will be given in the query string.
		public Guid NodeVersionId { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
	}
}
