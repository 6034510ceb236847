/*
 * Storage mode of a node, stored as a byte, where zero means not set.
 */
namespace FileService.Contract.Dtos
{
	public enum StorageStrategy : byte
	{
		NotSet = 0,
		Versioned = 1,
		Unversioned = 2
	}
}
