using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Globalization;
using System.Reflection;
using System.Threading;


namespace CyneVan.Resources.ViewModel.Devices {


	#region LocationViewModel Technology String Class

	/// <summary>
	/// A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	[GeneratedCode("DMKSoftware.CodeGenerators.Tools.StronglyTypedResourceBuilderEx", "2.7.0.0")]
	[DebuggerNonUserCode()]
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class LocationViewModel
	{
		#region INFRASTRUCURE

		static ResourceManager _resourceManager;
		static object _internalSyncObject;
		static CultureInfo _resourceCulture;
				


		public LocationViewModel()
		{
		}

		/// <summary>
		/// Returns the object used to synchronize the creation of the ResourceManager instance.
		/// </summary>
		public static object InternalSyncObject
		{
			get
			{
				if (object.ReferenceEquals(_internalSyncObject, null))
				{
					// The following creates a new instance of "object" class, and if _internalSyncObject is still null it sets _internalSyncObject to this new "object" class instance,
					// or if _internalSyncObject already references an existing object instance then the "object" instance that was just initialized gets garbage collected
					Interlocked.CompareExchange(ref _internalSyncObject, new object(), null);
				}
				return _internalSyncObject;
			}
		}

		/// <summary>
		/// Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(_resourceManager, null))
				{
					Monitor.Enter(InternalSyncObject);
					try
					{
						if (object.ReferenceEquals(_resourceManager, null))
						{
                            Interlocked.Exchange(ref _resourceManager, new ResourceManager("CyneVan.Resources.ViewModel.Devices.LocationViewModel", typeof(LocationViewModel).Assembly));
						}
					}
					finally
					{
						Monitor.Exit(InternalSyncObject);
					}
				}
				return _resourceManager;
			}            
		}

		/// <summary>
		/// Overrides the current thread's CurrentUICulture property for all
		/// resource lookups using this strongly typed resource class.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static CultureInfo Culture
		{
			get
			{
				return _resourceCulture;
			}
			set
			{
				_resourceCulture = value;
			}
		}
		#endregion

		public class ResourceNames
		{
			public const string HEADER_MESSAGEBOX_CONFIRMATION_DELETE_ALL_GATEWAYS = "HEADER_MESSAGEBOX_CONFIRMATION_DELETE_ALL_GATEWAYS";
			public const string HEADER_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION = "HEADER_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION";
			public const string HEADER_MESSAGEBOX_WARNING_CANNOT_DELETE_LAST_LOCATION = "HEADER_MESSAGEBOX_WARNING_CANNOT_DELETE_LAST_LOCATION";
			public const string TEXT_MESSAGEBOX_CONFIRMATION_DELETE_ALL_GATEWAYS = "TEXT_MESSAGEBOX_CONFIRMATION_DELETE_ALL_GATEWAYS";
			public const string TEXT_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION = "TEXT_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION";
			public const string TEXT_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION_WITH_GATEWAY = "TEXT_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION_WITH_GATEWAY";
			public const string TEXT_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION_WITH_GATEWAYS = "TEXT_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION_WITH_GATEWAYS";
			public const string TEXT_MESSAGEBOX_WARNING_CANNOT_DELETE_LAST_LOCATION = "TEXT_MESSAGEBOX_WARNING_CANNOT_DELETE_LAST_LOCATION";
		}
		
		public static string HEADER_MESSAGEBOX_CONFIRMATION_DELETE_ALL_GATEWAYS
		{
			get
			{
				return ResourceManager.GetString("HEADER_MESSAGEBOX_CONFIRMATION_DELETE_ALL_GATEWAYS", _resourceCulture);
			}
		}
		
		public static string HEADER_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION
		{
			get
			{
				return ResourceManager.GetString("HEADER_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION", _resourceCulture);
			}
		}
		
		public static string HEADER_MESSAGEBOX_WARNING_CANNOT_DELETE_LAST_LOCATION
		{
			get
			{
				return ResourceManager.GetString("HEADER_MESSAGEBOX_WARNING_CANNOT_DELETE_LAST_LOCATION", _resourceCulture);
			}
		}
		
		public static string TEXT_MESSAGEBOX_CONFIRMATION_DELETE_ALL_GATEWAYS
		{
			get
			{
				return ResourceManager.GetString("TEXT_MESSAGEBOX_CONFIRMATION_DELETE_ALL_GATEWAYS", _resourceCulture);
			}
		}
		
		public static string TEXT_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION
		{
			get
			{
				return ResourceManager.GetString("TEXT_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION", _resourceCulture);
			}
		}
		
		public static string TEXT_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION_WITH_GATEWAY
		{
			get
			{
				return ResourceManager.GetString("TEXT_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION_WITH_GATEWAY", _resourceCulture);
			}
		}
		
		public static string TEXT_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION_WITH_GATEWAYS
		{
			get
			{
				return ResourceManager.GetString("TEXT_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION_WITH_GATEWAYS", _resourceCulture);
			}
		}
		
		public static string TEXT_MESSAGEBOX_WARNING_CANNOT_DELETE_LAST_LOCATION
		{
			get
			{
				return ResourceManager.GetString("TEXT_MESSAGEBOX_WARNING_CANNOT_DELETE_LAST_LOCATION", _resourceCulture);
			}
		}
		
		public static string TEXT_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION_WITH_GATEWAYSFormat(
                object arg0)
		{
			return string.Format(_resourceCulture, TEXT_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION_WITH_GATEWAYS, arg0);
		}
	}
	#endregion
}
