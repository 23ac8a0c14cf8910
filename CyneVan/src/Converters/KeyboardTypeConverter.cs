/*
 * WPF value converter that maps KeyboardType values to display names and back, using two hand-kept
 * dictionaries that must stay mirror images of each other.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using CyneVan.Keyboards;
using CyneVan.Resources.Views.ModalWindows;

namespace CyneVan.Converters
{
    class KeyboardTypeConverter : IValueConverter
    {
        /// <summary>
        /// Every KeyboardType a binding can pass needs an entry here; an unlisted value makes
        /// Convert throw KeyNotFoundException.
        /// </summary>
        readonly IDictionary<Keyboards.KeyboardType, string> displayValues = new Dictionary<Keyboards.KeyboardType, string>() 
        { 
            { KeyboardType.FIFTEEN_KEYS, FeederParameterControl.COMBOBOX_KEYBOARD_TYPE_FIFTEEN_KEYS_DISPLAYNAME},
            { KeyboardType.TWELVE_KEYS, FeederParameterControl.COMBOBOX_KEYBOARD_TYPE_TWELVE_KEYS_DISPLAYNAME},
            { KeyboardType.MULTILYSER, FeederParameterControl.COMBOBOX_KEYBOARD_TYPE_MULTILYSER_DISPLAYNAME},
            { KeyboardType.UNDEFINED, "Undefined" } //Else No value found
        };

        /// <summary>
        /// Keys are the display names from displayValues, so two equal display strings would make
        /// this initializer throw on a duplicate key.
        /// </summary>
        readonly IDictionary<string, Keyboards.KeyboardType> reverseValues = new Dictionary<string, Keyboards.KeyboardType>() 
        { 
            { FeederParameterControl.COMBOBOX_KEYBOARD_TYPE_FIFTEEN_KEYS_DISPLAYNAME, KeyboardType.FIFTEEN_KEYS},
            { FeederParameterControl.COMBOBOX_KEYBOARD_TYPE_TWELVE_KEYS_DISPLAYNAME, KeyboardType.TWELVE_KEYS},
            { FeederParameterControl.COMBOBOX_KEYBOARD_TYPE_MULTILYSER_DISPLAYNAME, KeyboardType.MULTILYSER},
            { "Undefined", KeyboardType.UNDEFINED } //Else No value found
        };

        public object Convert(object keyboardType, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws on null or on a value that is not a KeyboardType; for example,
            // UNDEFINED returns "Undefined".
            return displayValues[(Keyboards.KeyboardType)keyboardType];
        }

        public object ConvertBack(object keyboardString, Type targetType, object parameter, CultureInfo culture)
        {
            // ToString throws on null, and any string not in the table throws
            // KeyNotFoundException; "Undefined" maps back to UNDEFINED.
            return reverseValues[keyboardString.ToString()];
        }
    }
}
