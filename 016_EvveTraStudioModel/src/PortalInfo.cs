/*
 * Describes a portal that PortalNode instances share, with a static counter that hands out ids.
 */
using System;
using System.Collections.Generic;

namespace EvveTra.Studio.Model
{
	public class PortalInfo
	{
		public static UInt32 NextPortalId { get; private set; }
		static PortalInfo()
		{
			NextPortalId = 0;
		}

		public UInt32 Id { get; set; }
		public Guid Guid { get; set; }
		public String Name { get; set; }

		public List<SignalInfo> Signals {get; set;}
		public List<PortalNode> Portals { get; private set; }

		public PortalInfo()
		{
			Guid = Guid.NewGuid();
			Signals = new List<SignalInfo>();
			Portals = new List<PortalNode>();
		}

		/// <summary>
		/// Without an id, the counter is incremented before use, so the first automatic Id is 1; an
		/// explicit id 5 sets NextPortalId to 6.
		/// </summary>
		public PortalInfo(string name, UInt32? id = null)
			: this()
		{
			NextPortalId = id.HasValue ? id.Value + 1 : NextPortalId + 1;
			Id = id ?? NextPortalId;
			Name = name;
		}
	}
}
