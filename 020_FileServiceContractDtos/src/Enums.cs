/*
 * Enumerations shared by the node contract types. NotSet is zero, so an unassigned field reads as
 * unset rather than as a real kind.
 */
namespace FileService.Contract.Dtos
{
	public enum NodeType
	{
		NotSet = 0,
		Folder = 1,
		File = 2
	}

	public enum NodePermission
	{
		NotSet = 0,
		/// <summary>
		/// The values rise from Read through Write to Manage, so permissions can be compared by
		/// size.
		/// </summary>
		Read = 10,
		Write = 20,
		Manage = 30
	}

	public enum NodeSortableProperty
	{
		Name,
		Extension,
		UpdatedDate,
		CreatedDate
	}

	public enum NodeVersionRelationType
	{
		GraphicProjectToExport,
		GraphicProjectToEvveTraStudioProject,

		ExportToGraphicProject,
		ExportToEvveTraStudioProject,

		EvveTraStudioProjectToGraphicProject,
		EvveTraStudioProjectToExport,
	}
}
