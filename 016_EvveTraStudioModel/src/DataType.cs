using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvveTra.Studio.Model
{
	public abstract class DataType : IEqualityComparer<DataType>, ICloneable
	{
		public abstract int NrBits { get; }
		public abstract bool IsDynamicLength { get; }

	    public abstract bool Validate(object value);
		public abstract byte[] GetBytes(object o);
		public abstract int GetByteCount(object o);
		public abstract object ConvertValue(object value);
		public abstract object Clone();

		
		public DataType(string name)
		{
			Name = name;
		}

		public string Name { get; protected set; }

		/// <summary>
		/// Types are equal when their bit widths match, regardless of Name.
		/// </summary>
		public virtual bool Equals(DataType x, DataType y)
		{
			return x.NrBits == y.NrBits;
		}

		public virtual int GetHashCode(DataType obj)
		{
			return obj.NrBits.GetHashCode();
		}

		private static Dictionary<string, Type> registeredTypes;
		public static Dictionary<string, Type> RegisteredTypes { get { if (registeredTypes == null) { registeredTypes = FindRegisteredTypes(); } return registeredTypes; } }

		private static Dictionary<string, Type> FindRegisteredTypes()
		{
			var registeredTypes = new Dictionary<string, Type>();

			// Scans every loaded assembly, so concrete types in assemblies not yet loaded are not
			// registered; UnknownDataType is left out, so no display name offers it.
			var types = from assembly in AppDomain.CurrentDomain.GetAssemblies()
						from t in assembly.GetTypes()
						where !t.IsAbstract && !t.IsInterface && typeof(DataType).IsAssignableFrom(t) && t != typeof(UnknownDataType)
						select t;

			foreach (var type in types)
			{
				// Each concrete type needs a public parameterless constructor; a type without one
				// makes the whole lookup throw.
				var instance = (DataType)Activator.CreateInstance(type);
				// Two types reporting the same Name make Add throw, so names must be unique.
				registeredTypes.Add(instance.Name, type);
			}
			return registeredTypes;
		}

		/// <summary>
		/// Takes the display name (as RegisteredTypes lists it) or the class name, which the XML
		/// writers store (for example "UByteType", or "UnknownDataType" for an unbound portal signal).
		/// </summary>
		public static DataType CreateType(string name)
		{
			RegisteredTypes.TryGetValue(name, out Type t);
			t = t ?? typeof(DataType).Assembly.GetTypes().FirstOrDefault(x => x.Name == name && x.IsSubclassOf(typeof(DataType)) && !x.IsAbstract);

			if (t == null)
				throw new ArgumentException(string.Format("There is no DataType called \"{0}\" registeredTypes", name));

			return (DataType)Activator.CreateInstance(t);
		}
	}
}
