/*
 * Builds and refreshes view models for file-service nodes from NodeResponseDto data. FromDto and
 * FromDtoAsync copy the DTO fields and then fetch the user's permission on each node through
 * INodeUsersApi. UpdateFromDto rewrites the same fields on an existing instance and keeps the
 * permission it already holds. Display properties derive the icon, the version text and a
 * local-time date from the stored values.
 */
using EvveTra.Infrastructure.Http.Proxy;
using EvveTra.Studio.Infrastructure;
using FileService.Client;
using FileService.Contract.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvveTra.Studio.ViewModels
{
	public class NodeViewModel : InfrastructureViewModel
	{
		public static async Task<IEnumerable<NodeViewModel>> FromDtoAsync(IEnumerable<NodeResponseDto> dtos, INodeUsersApi nodeUsersApi, Guid userId)
		{
			// The per-node permission lookups run concurrently, and Task.WhenAll returns the
			// results in input order. The whole task faults if any lookup fails.
			return await Task.WhenAll(dtos.Select(async e => await FromDto(e, nodeUsersApi, userId)));
		}

		public static async Task<NodeViewModel> FromDto(NodeResponseDto dto, INodeUsersApi nodeUsersApi, Guid userId)
		{
			var node = new NodeViewModel
			{
				Concurrency = dto.Concurrency,
				CreatedByUserId = dto.CreatedByUserId,
				CreatedDate = dto.CreatedDate,
				CurrentVersion = dto.CurrentVersion.ToString(),
				Deleted = dto.Deleted,
				Extension = dto.Type == NodeType.Folder ? "Folder" : dto.Extension,
				Id = dto.Id,
				LastStorageStrategy = dto.LastStorageStrategy,
				Name = dto.Name,
				ParentId = dto.ParentId,
				Type = dto.Type,
				UpdatedByUserId = dto.UpdatedByUserId,
				UpdatedDate = dto.UpdatedDate,
				Dto = dto
			};

			// Permission is the only value not taken from the DTO. It needs a second call keyed by
			// node and user, so the DTO must carry an Id because Id.Value is read here.
			var nodeUserResponse = await nodeUsersApi.GetByUserIdAsync(node.Id.Value, userId);
			nodeUserResponse.EnsureSuccessStatusCode();
			var nodeUser = await nodeUserResponse.Content();
			node.Permission = nodeUser.Permission;

			return node;
		}

		public static void UpdateFromDto(NodeViewModel node, NodeResponseDto dto)
		{
			node.Concurrency = dto.Concurrency;
			node.CreatedByUserId = dto.CreatedByUserId;
			node.CreatedDate = dto.CreatedDate;
			node.CurrentVersion = dto.CurrentVersion.ToString();
			node.Deleted = dto.Deleted;
			node.Extension = dto.Type == NodeType.Folder ? "Folder" : dto.Extension;
			node.Id = dto.Id;
			node.LastStorageStrategy = dto.LastStorageStrategy;
			node.Name = dto.Name;
			node.ParentId = dto.ParentId;
			node.Type = dto.Type;
			node.UpdatedByUserId = dto.UpdatedByUserId;
			node.UpdatedDate = dto.UpdatedDate;
			node.Dto = dto;
		}

		private string _name;
		private string _currentVersion;
		private DateTime _updatedDate;

		/// <summary>
		/// A node without an Id is treated as the root.
		/// </summary>
		public bool IsRootNode => !Id.HasValue;

		public Guid? Id { get; set; }

		public NodeType Type { get; set; }

		public NodeResponseDto Dto { get; internal set; }

		public string NodeTypeImageSource
		{
			get
			{
				if (Type != NodeType.Folder)
				{
					return "/Images/Icon/16/document.png";
				}
				else
				{
					return "/Images/Icon/folder.png";
				}
			}
		}

		public string Name
		{
			get => _name;
			set
			{
				if (value == _name) return;

				_name = value;
				RaisePropertyChanged(nameof(Name));
			}
		}

		public string Extension { get; set; }

		public bool Deleted { get; set; }

		public string CurrentVersion
		{
			get
			{
				// A non-folder shows "-1" as "+". Otherwise it appends "+" when the last storage
				// was unversioned, so version "3" with StorageStrategy.Unversioned shows "3+". A
				// folder shows an empty string.
				if (Type != NodeType.Folder)
				{
					if (_currentVersion == "-1")
					{
						return "+";
					}
					else
					{
						return _currentVersion + (LastStorageStrategy == StorageStrategy.Unversioned ? "+" : "");
					}
				}
				else
				{
					return "";
				}
			}
			// The setter raises a notification even when the value is unchanged. Changing Type or
			// LastStorageStrategy alone raises none, so the displayed version refreshes only when
			// this property is set.
			set
			{
				_currentVersion = value;
				RaisePropertyChanged(nameof(CurrentVersion));
			}
		}

		public StorageStrategy LastStorageStrategy { get; set; }

		public Guid? ParentId { get; set; }

		public DateTime CreatedDate { get; set; }

		public DateTime UpdatedDate
		{
			get
			{
				return _updatedDate;
			}

			set
			{
				if (value == _updatedDate) return;

				_updatedDate = value;

				// This announces UpdatedDisplayDate, the local-time value derived from this field,
				// rather than UpdatedDate itself.
				RaisePropertyChanged(nameof(UpdatedDisplayDate));
			}
		}

		public DateTime UpdatedDisplayDate => _updatedDate.ToLocalTime();

		public string Concurrency { get; set; }

		public Guid? CreatedByUserId { get; set; }

		public Guid? UpdatedByUserId { get; set; }

		public NodePermission Permission { get; private set; }
	}
}
