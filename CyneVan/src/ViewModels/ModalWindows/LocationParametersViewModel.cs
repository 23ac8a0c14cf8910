/*
 * Backs the add-or-edit location popup: it holds the description text, validates it through
 * IDataErrorInfo and exposes a close command. The text starts either from a numbered default or
 * from an existing location's name, and the close command is enabled only while that text is
 * non-empty.
 */
using System;
using System.ComponentModel.Composition;
using Cinch;
using CyneVan.Resources.Views.ModalWindows;
using MEFedMVVM.ViewModelLocator;

namespace CyneVan.ViewModels.ModalWindows
{
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[ExportViewModel("LocationParametersViewModel")]
	public class LocationParametersViewModel : ViewModelBase, System.ComponentModel.IDataErrorInfo
	{
		#region Fields

		private string descriptionLocation;

		#endregion

		/// <summary>
		/// Used for a new location; the number is passed into a resource format string to build the
		/// default description.
		/// </summary>
		public LocationParametersViewModel(int numberNewLocation)
		{
			descriptionLocation = AddLocationView
				.TEXT_DEFAULT_TEXTBOX_DESCRIPTION_LOCATIONFormat(numberNewLocation);

			CloseAddOrEditLocationPopUpCommand = new SimpleCommand<Object, Boolean?>(
				CloseAddOrEditLocationPopUpCommandCanExecute,
				CloseAddOrEditLocationPopUpCommandExecuted);
		}

		/// <summary>
		/// Used for editing; the description starts as the existing location's Name, so a null
		/// viewModel throws here.
		/// </summary>
		public LocationParametersViewModel(LocationViewModel viewModel)
		{
			descriptionLocation = viewModel.Name;

			CloseAddOrEditLocationPopUpCommand = new SimpleCommand<Object, Boolean?>(
				CloseAddOrEditLocationPopUpCommandCanExecute,
				CloseAddOrEditLocationPopUpCommandExecuted);
		}

		public SimpleCommand<Object, Boolean?> CloseAddOrEditLocationPopUpCommand { get; private set; }

		public string DescriptionLocation
		{
			get { return descriptionLocation; }
			set
			{
				if (value == descriptionLocation)
				{
					return;
				}

				descriptionLocation = value;

				NotifyPropertyChanged("DescriptionLocation");
			}
		}

		#region Implementation of IDataErrorInfo

		public string Error
		{
			get { return null; }
		}

		/// <summary>
		/// Only DescriptionLocation is checked: null or empty text yields the resource error
		/// message, whitespace-only text passes, and every other column returns null, meaning no
		/// error.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				string result = null;

				if (columnName == "DescriptionLocation")
				{
					if (string.IsNullOrEmpty(DescriptionLocation))
					{
						result = AddLocationView.TEXT_ERROR_MESSAGE_TEXTBOX_DESCRIPTION_LOCATION_EMPTY;
					}
				}

				return result;
			}
		}

		#endregion

		#region Private Functions

		/// <summary>
		/// Applies the same test as the validator, so the popup cannot be closed while the field
		/// shows its empty-text error.
		/// </summary>
		private bool CloseAddOrEditLocationPopUpCommandCanExecute(Object obj)
		{
			if (!string.IsNullOrEmpty(DescriptionLocation))
			{
				return true;
			}
			return false;
		}

		private void CloseAddOrEditLocationPopUpCommandExecuted(Boolean? result)
		{
			// The command parameter is ignored; the popup is always closed with true.
			CloseActivePopUpCommand.Execute(true);
		}

		#endregion
	}
}
