using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Globalization;
using System.Reflection;
using System.Threading;


namespace CyneVan.Resources.Views.ModalWindows {

	#region FeederParameterControl Technology String Class

	/// <summary>
	/// A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	[GeneratedCode("DMKSoftware.CodeGenerators.Tools.StronglyTypedResourceBuilderEx", "2.7.0.0")]
	[DebuggerNonUserCode()]
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class FeederParameterControl
	{
		#region INFRASTRUCURE

		static ResourceManager _resourceManager;
		static object _internalSyncObject;
		static CultureInfo _resourceCulture;

		public FeederParameterControl()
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
							Interlocked.Exchange(ref _resourceManager, new ResourceManager("CyneVan.Resources.Views.ModalWindows.FeederParameterControl", typeof(FeederParameterControl).Assembly));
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
			public const string COMBOBOX_KEYBOARD_TYPE_FIFTEEN_KEYS_DISPLAYNAME = "COMBOBOX_KEYBOARD_TYPE_FIFTEEN_KEYS_DISPLAYNAME";
			public const string COMBOBOX_KEYBOARD_TYPE_MULTILYSER_DISPLAYNAME = "COMBOBOX_KEYBOARD_TYPE_MULTILYSER_DISPLAYNAME";
			public const string COMBOBOX_KEYBOARD_TYPE_TWELVE_KEYS_DISPLAYNAME = "COMBOBOX_KEYBOARD_TYPE_TWELVE_KEYS_DISPLAYNAME";
			public const string TEXT_BUTTON_OK = "TEXT_BUTTON_OK";
			public const string TEXT_DEFAULT_TEXTBOX_DESCRIPTION_FEEDER = "TEXT_DEFAULT_TEXTBOX_DESCRIPTION_FEEDER";
			public const string TEXT_ERROR_MESSAGE_TEXTBOX_DESCRIPTION_FEEDER_EMPTY = "TEXT_ERROR_MESSAGE_TEXTBOX_DESCRIPTION_FEEDER_EMPTY";
			public const string TEXT_HEADER_ADD_FEEDER = "TEXT_HEADER_ADD_FEEDER";
			public const string TEXT_HEADER_FEEDER_PROPERTIES = "TEXT_HEADER_FEEDER_PROPERTIES";
			public const string TEXT_LABEL_CAN_ADDRESS_TERMINAL = "TEXT_LABEL_CAN_ADDRESS_TERMINAL";
			public const string TEXT_LABEL_DESCRIPTION_FEEDER = "TEXT_LABEL_DESCRIPTION_FEEDER";
			public const string TEXT_LABEL_KEYBOARD_TYPE = "TEXT_LABEL_KEYBOARD_TYPE";
		}

		public static string COMBOBOX_KEYBOARD_TYPE_FIFTEEN_KEYS_DISPLAYNAME
		{
			get
			{
				return ResourceManager.GetString("COMBOBOX_KEYBOARD_TYPE_FIFTEEN_KEYS_DISPLAYNAME", _resourceCulture);
			}
		}

		public static string COMBOBOX_KEYBOARD_TYPE_MULTILYSER_DISPLAYNAME
		{
			get
			{
				return ResourceManager.GetString("COMBOBOX_KEYBOARD_TYPE_MULTILYSER_DISPLAYNAME", _resourceCulture);
			}
		}

		public static string COMBOBOX_KEYBOARD_TYPE_TWELVE_KEYS_DISPLAYNAME
		{
			get
			{
				return ResourceManager.GetString("COMBOBOX_KEYBOARD_TYPE_TWELVE_KEYS_DISPLAYNAME", _resourceCulture);
			}
		}

		public static string TEXT_BUTTON_OK
		{
			get
			{
				return ResourceManager.GetString("TEXT_BUTTON_OK", _resourceCulture);
			}
		}

		public static string TEXT_DEFAULT_TEXTBOX_DESCRIPTION_FEEDER
		{
			get
			{
				return ResourceManager.GetString("TEXT_DEFAULT_TEXTBOX_DESCRIPTION_FEEDER", _resourceCulture);
			}
		}

		public static string TEXT_ERROR_MESSAGE_TEXTBOX_DESCRIPTION_FEEDER_EMPTY
		{
			get
			{
				return ResourceManager.GetString("TEXT_ERROR_MESSAGE_TEXTBOX_DESCRIPTION_FEEDER_EMPTY", _resourceCulture);
			}
		}

		public static string TEXT_HEADER_ADD_FEEDER
		{
			get
			{
				return ResourceManager.GetString("TEXT_HEADER_ADD_FEEDER", _resourceCulture);
			}
		}

		public static string TEXT_HEADER_FEEDER_PROPERTIES
		{
			get
			{
				return ResourceManager.GetString("TEXT_HEADER_FEEDER_PROPERTIES", _resourceCulture);
			}
		}

		public static string TEXT_LABEL_CAN_ADDRESS_TERMINAL
		{
			get
			{
				return ResourceManager.GetString("TEXT_LABEL_CAN_ADDRESS_TERMINAL", _resourceCulture);
			}
		}

		public static string TEXT_LABEL_DESCRIPTION_FEEDER
		{
			get
			{
				return ResourceManager.GetString("TEXT_LABEL_DESCRIPTION_FEEDER", _resourceCulture);
			}
		}

		public static string TEXT_LABEL_KEYBOARD_TYPE
		{
			get
			{
				return ResourceManager.GetString("TEXT_LABEL_KEYBOARD_TYPE", _resourceCulture);
			}
		}

		public static string TEXT_DEFAULT_TEXTBOX_DESCRIPTION_FEEDERFormat(object arg0)
		{
			return string.Format(_resourceCulture, TEXT_DEFAULT_TEXTBOX_DESCRIPTION_FEEDER, arg0);
		}
	}
	#endregion
}
