/*
 * Backs the new-feeder dialog. It holds the feeder's description, its CAN terminal address and its
 * keyboard type, and both the description and the address default from the feeder number passed
 * in. The address is stepped by a command whose can-execute check and the property setter both
 * keep it within 1 to 254. IDataErrorInfo reports an empty description, and the same rule gates
 * AddFeederCommand, which closes the popup with the dialog result.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Cinch;
using System.ComponentModel.Composition;
using MEFedMVVM.ViewModelLocator;
using CyneVan.Keyboards;
using CyneVan.Resources.Views.ModalWindows;

namespace CyneVan.ViewModels.ModalWindows
{
    [ExportViewModel("FeederParametersViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FeederParametersViewModel : ViewModelBase, IDataErrorInfo
    {
        private string descriptionFeeder;
        private int canAddressTerminal;
        private List<string> keyboardTypes; 
        private KeyboardType selectedKeyboardType;
        
        public FeederParametersViewModel(int numberNewFeeder)
        {
            descriptionFeeder = FeederParameterControl.TEXT_DEFAULT_TEXTBOX_DESCRIPTION_FEEDERFormat(numberNewFeeder);
            // The address starts equal to the feeder number. For example, feeder 3 gets address 3.
            canAddressTerminal = numberNewFeeder;
  
            ChangeCANAddressTerminal = new SimpleCommand<int, int>(
              delegate(int commandParameter)
              {
                  // A step of -1 is disabled at 1 and a step of +1 at 254. Any other step is
                  // allowed here, and the setter then drops a result outside 1 to 254.
                  switch (commandParameter)
                  {
                      case -1:
                          return (CANAddressTerminal > 1);

                      case 1:
                          return (CANAddressTerminal < 254);

                      default:
                          return true;
                  }
              },
              delegate(int inOrDecrement)
              {
                  CANAddressTerminal += inOrDecrement;
              });

            this.AddFeederCommand = new SimpleCommand<object, bool?>(CanExecuteAddFeederCommand,
               delegate(bool? result)
               {
                   // Closes the popup and hands on the bool? result received as the command
                   // parameter.
                   CloseActivePopUpCommand.Execute(result);
               }
            );

            // Display names for the keyboard choices, in fifteen-key, twelve-key, Multilyser
            // order. The selection starts at FIFTEEN_KEYS.
            keyboardTypes = new List<string>()
            {
                FeederParameterControl.COMBOBOX_KEYBOARD_TYPE_FIFTEEN_KEYS_DISPLAYNAME,
                FeederParameterControl.COMBOBOX_KEYBOARD_TYPE_TWELVE_KEYS_DISPLAYNAME,
                FeederParameterControl.COMBOBOX_KEYBOARD_TYPE_MULTILYSER_DISPLAYNAME
            };
            selectedKeyboardType = KeyboardType.FIFTEEN_KEYS;
            
        }

        #region Properties

        public SimpleCommand<int, int> ChangeCANAddressTerminal
        {
            get;
            private set;
        }

        public SimpleCommand<object, bool?> AddFeederCommand
        {
            get;
            private set;
        }

        public int CANAddressTerminal
        {
            get { return canAddressTerminal; }
            set 
            {
                // An equal value or one outside 1 to 254 is silently ignored, with no change
                // notification. For example, setting 255 leaves the address at its old value.
                if (value == canAddressTerminal || value < 1 || value > 254)
                    return;

                canAddressTerminal = value;
                NotifyPropertyChanged("CANAddressTerminal");
            }

        }

        public string DescriptionFeeder
        {
            get { return descriptionFeeder; }
            set 
            {
                if (value == descriptionFeeder)
                    return;

                descriptionFeeder = value;
                NotifyPropertyChanged("DescriptionFeeder");
            }

        }

        public KeyboardType SelectedKeyboardType
        {
            get { return selectedKeyboardType; }
            set
            {
                if(value == selectedKeyboardType)
                    return;
                
                selectedKeyboardType = value;
                NotifyPropertyChanged("SelectedKeyboardType");

            }

        }


        public List<string> KeyboardTypes
        {
            get { return this.keyboardTypes; }
            set
            {
                if(value == keyboardTypes)
                    return;

                keyboardTypes = value;
                NotifyPropertyChanged("KeyboardTypes");
            }
        }

        #endregion

        #region Interface IDataErrorInfo
        
        /// <summary>
        /// Only DescriptionFeeder is validated. Every other property name returns null, meaning no
        /// error.
        /// </summary>
        public string this[string columnName]
        {
            get 
            {
                string result = null;

                switch (columnName)
                {
                    case "DescriptionFeeder":
                        if (string.IsNullOrEmpty(DescriptionFeeder))
                            result = FeederParameterControl.TEXT_ERROR_MESSAGE_TEXTBOX_DESCRIPTION_FEEDER_EMPTY;
                        break;
                }

                return result;
            }
        }

        /// <summary>
        /// Null means no object-level error, so errors are shown only per property.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Matches the indexer's rule, so the add button is disabled exactly while the description
        /// error is shown.
        /// </summary>
        private bool CanExecuteAddFeederCommand(object obj)
        {

            if (string.IsNullOrEmpty(DescriptionFeeder) )
                return false;

            return true;
        }

        #endregion


    }
}
