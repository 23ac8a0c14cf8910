using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Globalization;
using System.Reflection;
using System.Threading;


namespace CyneVan.Resources.Views {

	#region MainWindow Technology String Class

	/// <summary>
	/// A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	[GeneratedCode("DMKSoftware.CodeGenerators.Tools.StronglyTypedResourceBuilderEx", "2.7.0.0")]
	[DebuggerNonUserCode()]
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class MainWindow
	{
		#region INFRASTRUCURE

		static ResourceManager _resourceManager;
		static object _internalSyncObject;
		static CultureInfo _resourceCulture;

		public MainWindow()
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
							Interlocked.Exchange(ref _resourceManager, new ResourceManager("CyneVan.Resources.Views.MainWindow", typeof(MainWindow).Assembly));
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
			public const string CONTEXT_MENU_RADPANE_HEADER_AUTO_HIDE = "CONTEXT_MENU_RADPANE_HEADER_AUTO_HIDE";
			public const string CONTEXT_MENU_RADPANE_HEADER_DOCKABLE = "CONTEXT_MENU_RADPANE_HEADER_DOCKABLE";
			public const string CONTEXT_MENU_RADPANE_HEADER_FLOATING = "CONTEXT_MENU_RADPANE_HEADER_FLOATING";
			public const string CONTEXT_MENU_RADPANE_HEADER_HIDE = "CONTEXT_MENU_RADPANE_HEADER_HIDE";
			public const string CONTEXT_MENU_RADPANE_HEADER_TABBED_DOCUMENT = "CONTEXT_MENU_RADPANE_HEADER_TABBED_DOCUMENT";
			public const string HEADER_MESSAGEBOX_EXCEPTION_OCCURED = "HEADER_MESSAGEBOX_EXCEPTION_OCCURED";
			public const string HEADER_MESSAGEBOX_UNRECOVERABLE_EXCEPTION_OCCURED = "HEADER_MESSAGEBOX_UNRECOVERABLE_EXCEPTION_OCCURED";
			public const string TEXT_MESSAGEBOX_EXCEPTION_OCCURED = "TEXT_MESSAGEBOX_EXCEPTION_OCCURED";
			public const string TEXT_MESSAGEBOX_UNRECOVERABLE_EXCEPTION_OCCURED = "TEXT_MESSAGEBOX_UNRECOVERABLE_EXCEPTION_OCCURED";
		}

		public static string CONTEXT_MENU_RADPANE_HEADER_AUTO_HIDE
		{
			get
			{
				return ResourceManager.GetString("CONTEXT_MENU_RADPANE_HEADER_AUTO_HIDE", _resourceCulture);
			}
		}

		public static string CONTEXT_MENU_RADPANE_HEADER_DOCKABLE
		{
			get
			{
				return ResourceManager.GetString("CONTEXT_MENU_RADPANE_HEADER_DOCKABLE", _resourceCulture);
			}
		}

		public static string CONTEXT_MENU_RADPANE_HEADER_FLOATING
		{
			get
			{
				return ResourceManager.GetString("CONTEXT_MENU_RADPANE_HEADER_FLOATING", _resourceCulture);
			}
		}

		public static string CONTEXT_MENU_RADPANE_HEADER_HIDE
		{
			get
			{
				return ResourceManager.GetString("CONTEXT_MENU_RADPANE_HEADER_HIDE", _resourceCulture);
			}
		}

		public static string CONTEXT_MENU_RADPANE_HEADER_TABBED_DOCUMENT
		{
			get
			{
				return ResourceManager.GetString("CONTEXT_MENU_RADPANE_HEADER_TABBED_DOCUMENT", _resourceCulture);
			}
		}

		public static string HEADER_MESSAGEBOX_EXCEPTION_OCCURED
		{
			get
			{
				return ResourceManager.GetString("HEADER_MESSAGEBOX_EXCEPTION_OCCURED", _resourceCulture);
			}
		}

		public static string HEADER_MESSAGEBOX_UNRECOVERABLE_EXCEPTION_OCCURED
		{
			get
			{
				return ResourceManager.GetString("HEADER_MESSAGEBOX_UNRECOVERABLE_EXCEPTION_OCCURED", _resourceCulture);
			}
		}

		public static string TEXT_MESSAGEBOX_EXCEPTION_OCCURED
		{
			get
			{
				return ResourceManager.GetString("TEXT_MESSAGEBOX_EXCEPTION_OCCURED", _resourceCulture);
			}
		}

		public static string TEXT_MESSAGEBOX_UNRECOVERABLE_EXCEPTION_OCCURED
		{
			get
			{
				return ResourceManager.GetString("TEXT_MESSAGEBOX_UNRECOVERABLE_EXCEPTION_OCCURED", _resourceCulture);
			}
		}
	}
	#endregion
}
