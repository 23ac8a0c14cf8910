/*
 * Holds one display row as a fixed set of label cells and turns a left click on the row into a
 * mediator message. The constructor builds one blank cell per column, and
 * ScreenOfDisplayViewModel.SetText later replaces each cell's Content as terminal text arrives and
 * sets IsMenuItem from the row's first character. On a left click the row reads IsMenuItem: an
 * unselected menu row sends "MoveToMenuItem" and a selected row with submenus sends
 * "DoubleClickItem". The screen that holds the row turns these messages into Up, Down or Return
 * keystrokes.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Cinch;
using CyneVan.Keyboards;
using CyneVan.Logic;
using SyteLix.NetTerminal;
using Color = System.Drawing.Color;
using FontFamily = System.Windows.Media.FontFamily;

namespace CyneVan.ViewModels.Display
{
    /// <summary>
    /// Viewmodel of a single row of a DVx-display.
    /// </summary>
    public class RowOfDisplayViewModel : DisplayViewModelBase
    {
        private ObservableCollection<Label> columns;
        private int rowNumber;

        public RowOfDisplayViewModel(int row, int numberOfColumns, Color foreGroundColor, Color backGroundColor)
            : base(foreGroundColor, backGroundColor)
        {
            // Register with Mediator
            Mediator.Instance.Register(this);

            // MoveToMenuItem subtracts this index from the screen's selected row to count arrow
            // presses; for example, selected row 1 and clicked row 4 give -3, which means three
            // Down presses.
            rowNumber = row;

            // Starting at NONE means clicks do nothing until SetText has classified the row.
            IsMenuItem = VarioMenuItem.NONE;

            columns = new ObservableCollection<Label>();
            // Each cell starts as a single space, and a column count of zero leaves the row empty.
            for (int j = 0; j < numberOfColumns; j++)
            {
                // The width, height and padding here match the labels that ShowSymbol builds, so a
                // cell replaced by a symbol keeps the same size.
                Columns.Add(new Label
                                {
                                    Width = 15.2,
                                    Height = 23.5,
                                    Content = " ",
                                    Foreground = new SolidColorBrush(Foreground),
                                    Padding = new Thickness(0.5),
                                    FontWeight = FontWeights.UltraBold,
                                    Background = new SolidColorBrush(Background),
                                    FontSize = 19,
                                    FontFamily = new FontFamily("Courier New"),
                                    HorizontalContentAlignment = HorizontalAlignment.Center,
                                    VerticalContentAlignment = VerticalAlignment.Stretch,
                                    VerticalAlignment = VerticalAlignment.Stretch,
                                    HorizontalAlignment = HorizontalAlignment.Stretch
                                });
            }

            // The command parameter is ignored, because the action depends only on the row's
            // current menu state.
            MouseLeftButtonDownCommand =
                new SimpleCommand<Object, object>((dummyParameter) =>
                                                  {
                                                      var selectedItem = IsMenuItem;
                                                      // SELECTED_NO_SUBMENUS and NONE match no case, so a
                                                      // click on those rows sends nothing.
                                                      switch (selectedItem)
                                                      {
                                                          case VarioMenuItem.UNSELECTED:
                                                              // The screen that contains this row compares its
                                                              // selectedRow with RowNumber and sends that many Up
                                                              // or Down presses.
                                                              Mediator.Instance.NotifyColleagues("MoveToMenuItem", this);
                                                              break;
                                                          case VarioMenuItem.SELECTED_HAS_SUBMENUS:
                                                              // The screen answers this message with a Return
                                                              // press followed by a release.
                                                              Mediator.Instance.NotifyColleagues("DoubleClickItem", this);
                                                              break;
                                                      }
                                                  }
                    );
        }

        /// <summary>
        /// The ObservableCollection of DisplayCharacterViewModels representing a line of the DVx display
        /// </summary>
        public ObservableCollection<Label> Columns
        {
            get { return columns; }
        }

        public SimpleCommand<Object, Object> MouseLeftButtonDownCommand { get; private set; }

        /// <summary>
        /// The index of this row on its screen.
        /// </summary>
        public int RowNumber
        {
            get { return rowNumber; }
        }
        public VarioMenuItem IsMenuItem { get; set; }
    }
}
