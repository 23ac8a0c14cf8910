using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Globalization;
using System.Reflection;
using System.Threading;


namespace CyneVan.Resources.ViewModel {


	#region DeviceTreeViewModel Technology String Class

	/// <summary>
	/// A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	[GeneratedCode("DMKSoftware.CodeGenerators.Tools.StronglyTypedResourceBuilderEx", "2.7.0.0")]
	[DebuggerNonUserCode()]
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class DeviceTreeViewModel
	{
		#region INFRASTRUCURE

		static ResourceManager _resourceManager;
		static object _internalSyncObject;
		static CultureInfo _resourceCulture;
				


		public DeviceTreeViewModel()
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
                            Interlocked.Exchange(ref _resourceManager, new ResourceManager("CyneVan.Resources.ViewModel.DeviceTreeViewModel", typeof(DeviceTreeViewModel).Assembly));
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
			public const string HEADER_MESSAGEBOX_ACCESS_ERROR_READING_DEVICE_TREE = "HEADER_MESSAGEBOX_ACCESS_ERROR_READING_DEVICE_TREE";
			public const string HEADER_MESSAGEBOX_CONFIRMATION_DELETE_DEVICE_TREE = "HEADER_MESSAGEBOX_CONFIRMATION_DELETE_DEVICE_TREE";
			public const string HEADER_MESSAGEBOX_ERROR_CREATING_CONFIGURATION_DIRECTORY = "HEADER_MESSAGEBOX_ERROR_CREATING_CONFIGURATION_DIRECTORY";
			public const string HEADER_MESSAGEBOX_ERROR_CREATING_CRASH_REPORT_DIRECTORY = "HEADER_MESSAGEBOX_ERROR_CREATING_CRASH_REPORT_DIRECTORY";
			public const string HEADER_MESSAGEBOX_ERROR_SAVING_DEVICE_TREE = "HEADER_MESSAGEBOX_ERROR_SAVING_DEVICE_TREE";
			public const string HEADER_MESSAGEBOX_XML_ERROR_DELETING_CONFIGURATION_FILE = "HEADER_MESSAGEBOX_XML_ERROR_DELETING_CONFIGURATION_FILE";
			public const string HEADER_MESSAGEBOX_XML_ERROR_READING_DEVICE_TREE = "HEADER_MESSAGEBOX_XML_ERROR_READING_DEVICE_TREE";
			public const string TEXT_MESSAGEBOX_ACCESS_ERROR_DEVICE_READING_TREE = "TEXT_MESSAGEBOX_ACCESS_ERROR_DEVICE_READING_TREE";
			public const string TEXT_MESSAGEBOX_CONFIRMATION_DELETE_DEVICE_TREE = "TEXT_MESSAGEBOX_CONFIRMATION_DELETE_DEVICE_TREE";
			public const string TEXT_MESSAGEBOX_ERROR_CREATING_CONFIGURATION_DIRECTORY = "TEXT_MESSAGEBOX_ERROR_CREATING_CONFIGURATION_DIRECTORY";
			public const string TEXT_MESSAGEBOX_ERROR_CREATING_CRASH_REPORT_DIRECTORY = "TEXT_MESSAGEBOX_ERROR_CREATING_CRASH_REPORT_DIRECTORY";
			public const string TEXT_MESSAGEBOX_ERROR_DELETING_CONFIGURATION_FILE = "TEXT_MESSAGEBOX_ERROR_DELETING_CONFIGURATION_FILE";
			public const string TEXT_MESSAGEBOX_ERROR_SAVING_DEVICE_TREE = "TEXT_MESSAGEBOX_ERROR_SAVING_DEVICE_TREE";
			public const string TEXT_MESSAGEBOX_XML_ERROR_READING_DEVICE_TREE = "TEXT_MESSAGEBOX_XML_ERROR_READING_DEVICE_TREE";
		}
		
		public static string HEADER_MESSAGEBOX_ACCESS_ERROR_READING_DEVICE_TREE
		{
			get
			{
				return ResourceManager.GetString("HEADER_MESSAGEBOX_ACCESS_ERROR_READING_DEVICE_TREE", _resourceCulture);
			}
		}
		
		public static string HEADER_MESSAGEBOX_CONFIRMATION_DELETE_DEVICE_TREE
		{
			get
			{
				return ResourceManager.GetString("HEADER_MESSAGEBOX_CONFIRMATION_DELETE_DEVICE_TREE", _resourceCulture);
			}
		}
		
		public static string HEADER_MESSAGEBOX_ERROR_CREATING_CONFIGURATION_DIRECTORY
		{
			get
			{
				return ResourceManager.GetString("HEADER_MESSAGEBOX_ERROR_CREATING_CONFIGURATION_DIRECTORY", _resourceCulture);
			}
		}
		
		public static string HEADER_MESSAGEBOX_ERROR_CREATING_CRASH_REPORT_DIRECTORY
		{
			get
			{
				return ResourceManager.GetString("HEADER_MESSAGEBOX_ERROR_CREATING_CRASH_REPORT_DIRECTORY", _resourceCulture);
			}
		}
		
		public static string HEADER_MESSAGEBOX_ERROR_SAVING_DEVICE_TREE
		{
			get
			{
				return ResourceManager.GetString("HEADER_MESSAGEBOX_ERROR_SAVING_DEVICE_TREE", _resourceCulture);
			}
		}
		
		public static string HEADER_MESSAGEBOX_XML_ERROR_DELETING_CONFIGURATION_FILE
		{
			get
			{
				return ResourceManager.GetString("HEADER_MESSAGEBOX_XML_ERROR_DELETING_CONFIGURATION_FILE", _resourceCulture);
			}
		}
		
		public static string HEADER_MESSAGEBOX_XML_ERROR_READING_DEVICE_TREE
		{
			get
			{
				return ResourceManager.GetString("HEADER_MESSAGEBOX_XML_ERROR_READING_DEVICE_TREE", _resourceCulture);
			}
		}
		
		public static string TEXT_MESSAGEBOX_ACCESS_ERROR_DEVICE_READING_TREE
		{
			get
			{
				return ResourceManager.GetString("TEXT_MESSAGEBOX_ACCESS_ERROR_DEVICE_READING_TREE", _resourceCulture);
			}
		}
		
		public static string TEXT_MESSAGEBOX_CONFIRMATION_DELETE_DEVICE_TREE
		{
			get
			{
				return ResourceManager.GetString("TEXT_MESSAGEBOX_CONFIRMATION_DELETE_DEVICE_TREE", _resourceCulture);
			}
		}
		
		public static string TEXT_MESSAGEBOX_ERROR_CREATING_CONFIGURATION_DIRECTORY
		{
			get
			{
				return ResourceManager.GetString("TEXT_MESSAGEBOX_ERROR_CREATING_CONFIGURATION_DIRECTORY", _resourceCulture);
			}
		}
		
		public static string TEXT_MESSAGEBOX_ERROR_CREATING_CRASH_REPORT_DIRECTORY
		{
			get
			{
				return ResourceManager.GetString("TEXT_MESSAGEBOX_ERROR_CREATING_CRASH_REPORT_DIRECTORY", _resourceCulture);
			}
		}
		
		public static string TEXT_MESSAGEBOX_ERROR_DELETING_CONFIGURATION_FILE
		{
			get
			{
				return ResourceManager.GetString("TEXT_MESSAGEBOX_ERROR_DELETING_CONFIGURATION_FILE", _resourceCulture);
			}
		}
		
		public static string TEXT_MESSAGEBOX_ERROR_SAVING_DEVICE_TREE
		{
			get
			{
				return ResourceManager.GetString("TEXT_MESSAGEBOX_ERROR_SAVING_DEVICE_TREE", _resourceCulture);
			}
		}
		
		public static string TEXT_MESSAGEBOX_XML_ERROR_READING_DEVICE_TREE
		{
			get
			{
				return ResourceManager.GetString("TEXT_MESSAGEBOX_XML_ERROR_READING_DEVICE_TREE", _resourceCulture);
			}
		}
		
		public static string TEXT_MESSAGEBOX_ACCESS_ERROR_DEVICE_READING_TREEFormat(
                object arg0)
		{
			return string.Format(_resourceCulture, TEXT_MESSAGEBOX_ACCESS_ERROR_DEVICE_READING_TREE, arg0);
		}
		
		public static string TEXT_MESSAGEBOX_ERROR_CREATING_CONFIGURATION_DIRECTORYFormat(
                object arg0)
		{
			return string.Format(_resourceCulture, TEXT_MESSAGEBOX_ERROR_CREATING_CONFIGURATION_DIRECTORY, arg0);
		}
		
		public static string TEXT_MESSAGEBOX_ERROR_CREATING_CRASH_REPORT_DIRECTORYFormat(
                object arg0)
		{
			return string.Format(_resourceCulture, TEXT_MESSAGEBOX_ERROR_CREATING_CRASH_REPORT_DIRECTORY, arg0);
		}
		
		public static string TEXT_MESSAGEBOX_ERROR_DELETING_CONFIGURATION_FILEFormat(
				object arg0)
		{
			return string.Format(_resourceCulture, TEXT_MESSAGEBOX_ERROR_DELETING_CONFIGURATION_FILE, arg0);
		}
		
		public static string TEXT_MESSAGEBOX_ERROR_SAVING_DEVICE_TREEFormat(
                object arg0)
		{
			return string.Format(_resourceCulture, TEXT_MESSAGEBOX_ERROR_SAVING_DEVICE_TREE, arg0);
		}
		
		public static string TEXT_MESSAGEBOX_XML_ERROR_READING_DEVICE_TREEFormat(
                object arg0, 
                object arg1)
		{
			return string.Format(_resourceCulture, TEXT_MESSAGEBOX_XML_ERROR_READING_DEVICE_TREE, arg0, arg1);
		}
	}
	#endregion
}
