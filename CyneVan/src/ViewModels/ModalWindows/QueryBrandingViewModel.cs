/*
 * Lets the user pick one of four brandings and saves the choice through an injected
 * IBrandingProvider. On construction the current branding is read from a RegistryBrandingProvider
 * and its matching flag is set. Each flag setter also records its branding in selectedBranding,
 * which the select command turns into the enum name passed to SetBranding. Registry write failures
 * caused by security or access errors are shown as a warning, and the popup is closed afterwards
 * either way.
 */
using System;
using System.ComponentModel.Composition;
using System.Security;
using System.Windows;
using Cinch;
using CyneVan.Helpers.QueryBranding;
using MEFedMVVM.ViewModelLocator;
using Microsoft.Practices.Unity;
using CyneVan.Resources.Views.ModalWindows;
using Enums = CyneVan.Enums;

namespace CyneVan.ViewModels.ModalWindows
{
	[ExportViewModel("QueryBrandingViewModel")]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class QueryBrandingViewModel : ViewModelBase
	{
		#region Fields
		private Enums.Branding selectedBranding;
		private bool isDesignIxleRa;
		private bool isDesignBrinebex;
		private bool isDesignPririnor;
		private bool isDesignNeutral;
		#endregion

		/// <summary>
		/// Parameterless constructor; the provider is resolved from the application's Unity
		/// container.
		/// </summary>
		public QueryBrandingViewModel() : this(NetTerminalPlusApp.UnityContainer.Resolve<IBrandingProvider>())
		{
		}

		public QueryBrandingViewModel(IBrandingProvider brandingProvider)
		{
			// Going through the flag properties here also sets selectedBranding, so confirming
			// without changing anything saves the current branding again. A value outside the four
			// cases sets no flag and leaves the command disabled.
			switch (new RegistryBrandingProvider().GetBranding())
			{
				case Enums.Branding.IxleRa: IsDesignIxleRa = true; break;
				case Enums.Branding.Brinebex: IsDesignBrinebex = true; break;
				case Enums.Branding.Pririnor: IsDesignPririnor = true; break;
				case Enums.Branding.Neutral: IsDesignNeutral = true; break;
			}

			// Enabled while any flag is true; clearing a flag leaves selectedBranding unchanged.
			SelectBrandingCommand = new SimpleCommand<Object, Boolean?>(obj => IsDesignIxleRa || IsDesignBrinebex || IsDesignPririnor || IsDesignNeutral,
				(result) =>
				{
					// SetBranding receives the enum member's name, for example "Neutral", not its
					// numeric value.
					string branding = Enum.GetName(typeof(Enums.Branding), selectedBranding);
					try
					{
						brandingProvider.SetBranding(branding);
					}
					catch (SecurityException)
					{
						MessageBox.Show(QueryBrandingView.TEXT_MESSAGEBOX_WRITE_ERROR_BRANDING_REGISTRYFormat(branding),
						                QueryBrandingView.HEADER_MESSAGEBOX_WRITE_ERROR_BRANDING_REGISTRY,
						                MessageBoxButton.OK, MessageBoxImage.Warning);
					}
					catch (UnauthorizedAccessException)
					{
						MessageBox.Show(QueryBrandingView.TEXT_MESSAGEBOX_WRITE_ERROR_BRANDING_REGISTRYFormat(branding),
						                QueryBrandingView.HEADER_MESSAGEBOX_WRITE_ERROR_BRANDING_REGISTRY,
						                MessageBoxButton.OK, MessageBoxImage.Warning);
					}
					// Reached after success or after a caught SecurityException or
					// UnauthorizedAccessException; any other exception escapes and the popup stays
					// open.
					CloseActivePopUpCommand.Execute(result);
				});
		}

		public SimpleCommand<Object, Boolean?> SelectBrandingCommand { get; private set; }

		public bool IsDesignIxleRa
		{
			get { return isDesignIxleRa; }
			set
			{
				if (isDesignIxleRa == value) return;
				// A flag that is set records its branding, so the most recently checked box
				// decides what is saved.
				if (value) this.selectedBranding = Enums.Branding.IxleRa;
				isDesignIxleRa = value;
				NotifyPropertyChanged("IsDesignIxleRa");
			}
		}

		public bool IsDesignBrinebex
		{
			get { return isDesignBrinebex; }
			set
			{
				if (isDesignBrinebex == value) return;
				if (value) this.selectedBranding = Enums.Branding.Brinebex;
				isDesignBrinebex = value;
				NotifyPropertyChanged("IsDesignBrinebex");
			}
		}

		public bool IsDesignPririnor
		{
			get { return isDesignPririnor; }
			set
			{
				if (isDesignPririnor == value) return;
				if (value) this.selectedBranding = Enums.Branding.Pririnor;
				isDesignPririnor = value;
				NotifyPropertyChanged("IsDesignPririnor");
			}
		}

		public bool IsDesignNeutral
		{
			get { return isDesignNeutral; }
			set
			{
				if (isDesignNeutral == value) return;
				if (value) this.selectedBranding = Enums.Branding.Neutral;
				isDesignNeutral = value;
				NotifyPropertyChanged("IsDesignNeutral");
			}
		}
	}
}
