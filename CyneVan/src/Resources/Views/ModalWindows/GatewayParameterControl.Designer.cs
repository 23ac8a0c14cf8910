using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Globalization;
using System.Reflection;
using System.Threading;


namespace CyneVan.Resources.Views.ModalWindows {

	#region GatewayParameterControl Technology String Class

	/// <summary>
	/// A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	[GeneratedCode("DMKSoftware.CodeGenerators.Tools.StronglyTypedResourceBuilderEx", "2.7.0.0")]
	[DebuggerNonUserCode()]
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class GatewayParameterControl
	{
		#region INFRASTRUCURE

		static ResourceManager _resourceManager;
		static object _internalSyncObject;
		static CultureInfo _resourceCulture;

		public GatewayParameterControl()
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
							Interlocked.Exchange(ref _resourceManager, new ResourceManager("CyneVan.Resources.Views.ModalWindows.GatewayParameterControl", typeof(GatewayParameterControl).Assembly));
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
			public const string TEXT_CHECKBOX_RECONNECT = "TEXT_CHECKBOX_RECONNECT";
			public const string TEXT_DEFAULT_TEXTBOX_DESCRIPTION_GATEWAY = "TEXT_DEFAULT_TEXTBOX_DESCRIPTION_GATEWAY";
			public const string TEXT_ERROR_MESSAGE_IP_ADDRESS_GATEWAY_INVALID = "TEXT_ERROR_MESSAGE_IP_ADDRESS_GATEWAY_INVALID";
			public const string TEXT_ERROR_MESSAGE_TEXTBOX_DESCRIPTION_GATEWAY_EMPTY = "TEXT_ERROR_MESSAGE_TEXTBOX_DESCRIPTION_GATEWAY_EMPTY";
			public const string TEXT_ERROR_MESSAGE_TEXTBOX_IP_ADDRESS_GATEWAY_EMPTY = "TEXT_ERROR_MESSAGE_TEXTBOX_IP_ADDRESS_GATEWAY_EMPTY";
			public const string TEXT_HEADER_GATEWAY_PROPERTIES = "TEXT_HEADER_GATEWAY_PROPERTIES";
			public const string TEXT_LABEL_DESCRIPTION_GATEWAY = "TEXT_LABEL_DESCRIPTION_GATEWAY";
			public const string TEXT_LABEL_IP_ADDRESS_GATEWAY = "TEXT_LABEL_IP_ADDRESS_GATEWAY";
			public const string TEXT_LABEL_PORT_NUMBER_GATEWAY = "TEXT_LABEL_PORT_NUMBER_GATEWAY";
		}

		public static string TEXT_CHECKBOX_RECONNECT
		{
			get
			{
				return ResourceManager.GetString("TEXT_CHECKBOX_RECONNECT", _resourceCulture);
			}
		}

		public static string TEXT_DEFAULT_TEXTBOX_DESCRIPTION_GATEWAY
		{
			get
			{
				return ResourceManager.GetString("TEXT_DEFAULT_TEXTBOX_DESCRIPTION_GATEWAY", _resourceCulture);
			}
		}

		public static string TEXT_ERROR_MESSAGE_IP_ADDRESS_GATEWAY_INVALID
		{
			get
			{
				return ResourceManager.GetString("TEXT_ERROR_MESSAGE_IP_ADDRESS_GATEWAY_INVALID", _resourceCulture);
			}
		}

		public static string TEXT_ERROR_MESSAGE_TEXTBOX_DESCRIPTION_GATEWAY_EMPTY
		{
			get
			{
				return ResourceManager.GetString("TEXT_ERROR_MESSAGE_TEXTBOX_DESCRIPTION_GATEWAY_EMPTY", _resourceCulture);
			}
		}

		public static string TEXT_ERROR_MESSAGE_TEXTBOX_IP_ADDRESS_GATEWAY_EMPTY
		{
			get
			{
				return ResourceManager.GetString("TEXT_ERROR_MESSAGE_TEXTBOX_IP_ADDRESS_GATEWAY_EMPTY", _resourceCulture);
			}
		}

		public static string TEXT_HEADER_GATEWAY_PROPERTIES
		{
			get
			{
				return ResourceManager.GetString("TEXT_HEADER_GATEWAY_PROPERTIES", _resourceCulture);
			}
		}

		public static string TEXT_LABEL_DESCRIPTION_GATEWAY
		{
			get
			{
				return ResourceManager.GetString("TEXT_LABEL_DESCRIPTION_GATEWAY", _resourceCulture);
			}
		}

		public static string TEXT_LABEL_IP_ADDRESS_GATEWAY
		{
			get
			{
				return ResourceManager.GetString("TEXT_LABEL_IP_ADDRESS_GATEWAY", _resourceCulture);
			}
		}

		public static string TEXT_LABEL_PORT_NUMBER_GATEWAY
		{
			get
			{
				return ResourceManager.GetString("TEXT_LABEL_PORT_NUMBER_GATEWAY", _resourceCulture);
			}
		}

		public static string TEXT_DEFAULT_TEXTBOX_DESCRIPTION_GATEWAYFormat(object arg0)
		{
			return string.Format(_resourceCulture, TEXT_DEFAULT_TEXTBOX_DESCRIPTION_GATEWAY, arg0);
		}
	}
	#endregion
}
