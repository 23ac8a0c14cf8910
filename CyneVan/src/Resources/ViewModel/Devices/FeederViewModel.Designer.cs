using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Globalization;
using System.Reflection;
using System.Threading;


namespace CyneVan.Resources.ViewModel.Devices {

	#region FeederViewModel Technology String Class

	/// <summary>
	/// A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	[GeneratedCode("DMKSoftware.CodeGenerators.Tools.StronglyTypedResourceBuilderEx", "2.7.0.0")]
	[DebuggerNonUserCode()]
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class FeederViewModel
	{
		#region INFRASTRUCURE

		static ResourceManager _resourceManager;
		static object _internalSyncObject;
		static CultureInfo _resourceCulture;

		public FeederViewModel()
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
							Interlocked.Exchange(ref _resourceManager, new ResourceManager("CyneVan.Resources.ViewModel.Devices.FeederViewModel", typeof(FeederViewModel).Assembly));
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
			public const string HEADER_MESSAGEBOX_CONFIRMATION_DELETE_FEEDER = "HEADER_MESSAGEBOX_CONFIRMATION_DELETE_FEEDER";
			public const string TEXT_MESSAGEBOX_CONFIRMATION_DELETE_FEEDER = "TEXT_MESSAGEBOX_CONFIRMATION_DELETE_FEEDER";
		}

		public static string HEADER_MESSAGEBOX_CONFIRMATION_DELETE_FEEDER
		{
			get
			{
				return ResourceManager.GetString("HEADER_MESSAGEBOX_CONFIRMATION_DELETE_FEEDER", _resourceCulture);
			}
		}

		public static string TEXT_MESSAGEBOX_CONFIRMATION_DELETE_FEEDER
		{
			get
			{
				return ResourceManager.GetString("TEXT_MESSAGEBOX_CONFIRMATION_DELETE_FEEDER", _resourceCulture);
			}
		}
	}
	#endregion
}
