using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Cinch;
using CyneVan.DataModel;
using CyneVan.Keyboards;
using CyneVan.Logic;
using SyteLix.NetTerminal;
using GalaSoft.MvvmLight.Threading;
using FontFamily = System.Windows.Media.FontFamily;
using Image = System.Windows.Controls.Image;

namespace CyneVan.ViewModels.Display
{
    /// <summary>
    /// ViewModel of the entire display of a DVx-device. By subscribing to an ITerminalClient, updates 
    /// to an ObservableView of RowOfDisplayViewModels are triggered, which leads to an automatic update of the control
    /// and the screen.
    /// </summary>
    public class ScreenOfDisplayViewModel : DisplayViewModelBase
    {
        /// <summary>
        /// view models of rows of the display
        /// </summary>
        private ObservableCollection<RowOfDisplayViewModel> rows;

        /// <summary>
        /// buffered display content, when new display context is identical to the 
        /// previous, avoid refresh of that character on the WPF display - 
        /// refresh of WPF controls is quite time consuming!
        /// </summary>
        private string[,] screenCache;

        /// <summary>
        /// row currently highlighted as menu item
        /// </summary>
        private int selectedRow;

        /// <summary>
        /// Bitmap of special characters
        /// </summary>
        private Bitmap[] specialCharacter;

        /// <summary>
        /// WPF controls representing special characters, currently these characters are not used
        /// </summary>
        private Object[] redrawnSpecialCharacter;

        /// <summary>
        /// reference to the underlying model being displayed
        /// </summary>
        private readonly Feeder feeder;

        /// <summary>
        /// reference to the NetTerminel connection
        /// </summary>
        private readonly ITerminalClient client;

        /// <summary>
        /// Builds the row view models, the per-cell cache and the event hookups for one terminal;
        /// only events whose terminal Guid matches the feeder's Guid change this screen.
        /// </summary>
        public ScreenOfDisplayViewModel(int numberOfRows, int numberOfColumns, ITerminalClient client, TerminalDisplay display, Feeder feeder)
            : base(display.Foreground, display.Background)
        {
            // Should be initialized by container anyway, this is useful when not inside a dispatcher thread
            if (DispatcherHelper.UIDispatcher == null)
            {
                DispatcherHelper.Initialize();
            }

            this.client = client;
            this.feeder = feeder;

            // -1 means no menu row is currently known to be highlighted.
            this.selectedRow = -1;
            // Both arrays hold 32 entries, one per control code 0x00 to 0x1F that the device can
            // send as a bitmap symbol.
            specialCharacter = new Bitmap[32];
            redrawnSpecialCharacter = new object[32];
            rows = new ObservableCollection<RowOfDisplayViewModel>();
            // The cache dimensions must match the rows built by Initialize, because SetText
            // indexes both with the same row and column.
            screenCache = new string[numberOfRows, numberOfColumns];

            Initialize(numberOfRows, numberOfColumns);

            MouseRightButtonDownCommand =
                new SimpleCommand<Object, object>((dummyParameter) => SendKeystroke(Key.Escape));

            // Attach to the client (provides updates via events)
            client.TextChanged += SetText;
            client.BitmapChanged += SetBitmap;
            // Rebuilds only when the row count actually changes and the event belongs to this
            // feeder, so resolution events from other terminals or repeated events with the same
            // count are ignored.
            client.ResolutionDisplayChanged += (o, args) =>
                                                   {
                                                       if (Rows.Count != args.RowCount &&
                                                           this.feeder.Guid.CompareTo(args.GuidTerminal) == 0)
                                                       {
                                                           Console.WriteLine("client.ResolutionDisplayChanged this.feeder.Guid: {0} this.Rows.Count: {1} ", this.feeder.Guid, Rows.Count);
                                                           Console.WriteLine("                               args.GuidTerminal: {0}   args.RowCount: {1} ", args.GuidTerminal, args.RowCount);
                                                           // A new empty cache is needed, otherwise cells that
                                                           // equal their old contents would be skipped and the
                                                           // freshly blank rows would never be filled in.
                                                           screenCache = new string[args.RowCount, numberOfColumns];
                                                           Initialize(args.RowCount, numberOfColumns);
                                                           // Asks the device to resend the whole screen so the
                                                           // new empty rows get content.
                                                           client.RefreshTerminal(display);
                                                       }
                                                   };
            Mediator.Instance.Register(this);
        }

        /// <summary>
        /// Replaces every row with a blank one on the UI thread; Invoke blocks the caller until the
        /// rows exist, so SetText afterwards sees the new count.
        /// </summary>
        private void Initialize(int numberOfRows, int numberOfColumns)
        {
            // Regenerate the display content, this is called from an arbitrary background thread (Async!), so need to
            // invoke redraw on the UI dispatcher
            DispatcherHelper.UIDispatcher.Invoke(new Action(() =>
                                       {
                                           Rows.Clear();

                                           // fill ViewModel with empty Rows
                                           for (int i = 0; i < numberOfRows; i++)
                                           {
                                               Rows.Add(new RowOfDisplayViewModel(i,
                                                                                  numberOfColumns, ForegroundColor,
                                                                                  BackgroundColor));
                                           }
                                       }));
        }

        /// <summary>
        /// The view models of the display rows
        /// </summary>
        public ObservableCollection<RowOfDisplayViewModel> Rows
        {
            get { return rows; }
        }

        public SimpleCommand<Object, Object> MouseRightButtonDownCommand { get; private set; } 

        /// <summary>
        /// Callback method to handle events on display changes, called in arbitrary thread.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="args"></param>
        public void SetText(object o, TerminalDisplayEventArgs args)
        {
            // Ignores updates meant for a different terminal sharing the same client.
            if (args.GuidTerminal.CompareTo(this.feeder.Guid) != 0)
            {
                return;
            }

            int writeableRows = args.Rows.Length;
            // When the device sends more rows than are built, the surplus rows are dropped instead
            // of indexing past the collection.
            if (writeableRows > rows.Count)
            {
                Console.WriteLine("SetText -> args.GuidTerminal: {0}  args.Rows.Length: {1}", args.GuidTerminal, args.Rows.Length);
                Console.WriteLine("                 feeder.Guid: {0}        rows.count: {1}", this.feeder.Guid, this.rows.Count);
                writeableRows = rows.Count;
            }

            // Each row's first character marks its menu state; selectedRow holds the selected menu
            // row of this screen, or -1 when none is selected.
            this.selectedRow = -1;
            for (var row = 0; row < writeableRows; row++)
            {
                // check if current row is a menu
                try
                {
                    // An empty row string makes Substring throw ArgumentOutOfRangeException; it is
                    // caught below and the row keeps its previous menu state.
                    switch (args.Rows[row].Substring(0, 1)[0])
                    {
                        case 'G':
                            rows[row].IsMenuItem = VarioMenuItem.SELECTED_NO_SUBMENUS;
                            this.selectedRow = row;
                            break;
                        case 'h':
                            rows[row].IsMenuItem = VarioMenuItem.SELECTED_HAS_SUBMENUS;
                            this.selectedRow = row;
                            break;
                        // "22" at the start of a row is treated as a plain row, while '2' followed
                        // by anything else marks an unselected menu entry.
                        case '2': // 34630-09 Main menu unselected
                            if (args.Rows[row].Substring(1, 1)[0] == '2')
                            {
                                rows[row].IsMenuItem = VarioMenuItem.NONE;
                            }
                            else
                            {
                                rows[row].IsMenuItem = VarioMenuItem.UNSELECTED;
                            }
                            break;
                        default:
                            rows[row].IsMenuItem = VarioMenuItem.NONE;
                            break;
                    }
                }
                catch (ArgumentOutOfRangeException e)
                {
                    Console.WriteLine("SetText: ArgumentOutOfRangeException source: {0} row: {1}", e.Source, row);
                }

                // Row strings longer than the built column count throw IndexOutOfRangeException on
                // the cache; the catch logs it and the remaining columns are still tried.
                for (int column = 0; column < args.Rows[row].Length; column++)
                {
                    string cellChar = args.Rows[row].Substring(column, 1);

                    try
                    {
                        // Only changed cells are redrawn, because updating WPF controls is slow;
                        // e.g. a 40-column row with one changed digit costs one UI invocation
                        // instead of forty.
                        if (screenCache[row, column] != cellChar)
                        {
                            screenCache[row, column] = cellChar;

                            Action invokedAction;

                            // find special character and assign it to the correct image
                            switch (args.Rows[row].Substring(column, 1)[0])
                            {
                                case '\x04': // arrow right
                                case '~':    // arrow right speed
                                    invokedAction = ShowSymbol(row, column, "→", "Cambria", 17, FontWeights.Bold);
                                    break;
                                case '\x05':    // bullet
                                    invokedAction = ShowSymbol(row, column, "ü", "WingDings", 19, FontWeights.Bold);
                                    break;
                                // Lines are created inside the UI dispatcher call because WPF
                                // shapes must be built on the thread that shows them.
                                case '\x0d':    // vertical bar
                                                // draw it in the same way as the graphical symbol
                                    DispatcherHelper.UIDispatcher.Invoke(new Action(() =>
                                                                     {
                                                                         var verticalBar = new Line
                                                                                               {
                                                                                                   X1 = 5,
                                                                                                   X2 = 5,
                                                                                                   Y1 = 0,
                                                                                                   Y2 = 40,
                                                                                                   Stroke =
                                                                                                       new
                                                                                                       SolidColorBrush(
                                                                                                       Foreground),
                                                                                                   StrokeThickness =
                                                                                                       1.5
                                                                                               };


                                                                         rows[row].Columns[column].Content =
                                                                             verticalBar;
                                                                     }));
                                    // The drawing already happened above, so the shared Invoke
                                    // after the switch gets an empty action.
                                    invokedAction = () => { };
                                    break;
                                case '\x0e':    // dashed line
                                    DispatcherHelper.UIDispatcher.Invoke(new Action(() =>
                                                                     {
                                                                         var verticalDashedLine
                                                                             = new Line
                                                                                   {
                                                                                       X1 = 5,
                                                                                       X2 = 5,
                                                                                       Y1 = 0,
                                                                                       Y2 = 40,
                                                                                       Stroke =
                                                                                           new
                                                                                           SolidColorBrush(Foreground)
                                                                                   };

                                                                         var dashCollection =
                                                                             new DoubleCollection();
                                                                         // Dash and gap of 2 stroke widths each give an
                                                                         // evenly dashed vertical line.
                                                                         dashCollection.Add(2);
                                                                         dashCollection.Add(2);
                                                                         verticalDashedLine.StrokeDashArray =
                                                                             dashCollection;

                                                                         verticalDashedLine.StrokeDashCap =
                                                                             PenLineCap.Round;

                                                                         rows[row].Columns[column].Content =
                                                                             verticalDashedLine;
                                                                     }));
                                    invokedAction = () => { };
                                    break;
                                default:
                                    // Remaining codes below 0x0F are drawn from the
                                    // device-supplied bitmap indexed by the code; this also runs
                                    // the bitmap action twice, once here and once below.
                                    if (args.Rows[row].Substring(column, 1)[0] < 0x0f)
                                    {
                                        invokedAction = ShowBitmap(args, row, column);
                                        DispatcherHelper.UIDispatcher.Invoke(ShowBitmap(args, row, column));
                                    }
                                    else
                                    {
                                        invokedAction = ShowString(row, column, cellChar);
                                    }
                                    break;
                            }

                            // Every branch leaves an action here, so each changed cell causes
                            // exactly one UI-thread update besides the line and bitmap cases
                            // above.
                            DispatcherHelper.UIDispatcher.Invoke(invokedAction);
                        }
                    }
                    catch (IndexOutOfRangeException e)
                    {
                        Console.WriteLine("SetText: IndexOutOfRangeException source: {0} column:{1} row:{2} ", e.Source,
                                          column, row);
                    }
                }
            }
        }

        /// <summary>
        /// Replace text in display with graphical symbol. Symbol can be represented by font charater
        /// (in standard Windows fonts), special ASCII symbol send by DVx or graphical bitmap, as send
        /// by DVx to interchange every symbol.
        /// These methods return an Action, which needs to be invoked by the UI Dispatcher, because changeing the 
        /// display content needs to be done in the UI thread. The Methods ShowString and ShowBitmap are
        /// disposable Methods, so they can be encapsulated directly. For ShowSymbol, the setting of Rows[row] needs
        /// to be lifted out of the function by assigning the Action that will be returned to the former Action (invokedAction).
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="character"></param>
        /// <param name="fontFamily"></param>
        /// <param name="fontSize"></param>
        /// <param name="weight"></param>
        /// <returns>action to be invoked from UI Dispatcher</returns>
        private Action ShowSymbol(int row, int column, String character, String fontFamily, int fontSize, FontWeight weight)
        {
            // use a ContentControl (not a TextControl) to make content appear in the correct color
            // use Font family that are preinstalled on every Windows OS (not customer specific fonts)
            // use FontWeight Bold or UltraBold or font that looks light gray on black background (like Cambria)
            return (new Action(() => { rows[row].Columns[column].Content = new Label { Width = 15.2, Height = 23.5, Content = character, Foreground = new SolidColorBrush(Foreground), Padding = new Thickness(0.5), FontWeight = weight, Background = new SolidColorBrush(Background), FontSize = fontSize, FontFamily = new FontFamily(fontFamily), HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch }; }));
        }

        /// <summary>
        /// The character code is used directly as the index into specialCharacter, so it must be
        /// below the array length.
        /// </summary>
        private Action ShowBitmap(TerminalDisplayEventArgs args, int row, int column)
        {
            return (new Action(() => { var img = new Image { Source = GetImageFromBitMap(specialCharacter[args.Rows[row].Substring(column, 1)[0]]), Width = 15.1, Height = 28d }; rows[row].Columns[column].Content = img; }));
        }

        private Action ShowString(int row, int column, string cellChar)
        {
            return (new Action(() => { try { rows[row].Columns[column].Content = cellChar; } catch (ArgumentOutOfRangeException e) { Console.WriteLine("Showstring: ArgumentOutOfRangeException source: {0} row: {1}", e.Source, row);} }));
        }

        /// <summary>
        /// A null bitmap, for a code the device never defined, is replaced by a blank 20 by 20
        /// image so the cell still shows something.
        /// </summary>
        private BitmapSource GetImageFromBitMap(Bitmap bitmap)
        {
            Bitmap image = bitmap;
            if (image == null)
            {
                image = new Bitmap(20, 20);
            }
            // GetHbitmap creates a GDI handle per call; it is released once the image is copied.
            IntPtr ptr = image.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(ptr);
            }
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Handle event to set a special character (bitmap), please note, that currently special characters are not used in application.
        /// Regarding re-rendering as control, works here because this method is called from UI thread.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="args"></param>
        public void SetBitmap(object o, TerminalDisplayEventArgs args)
        {
            // Replaces the whole symbol table with the device's array; its length may differ from
            // the 32 slots allocated in the constructor.
            specialCharacter = args.SpecialLetter;
            
            for (int charID = 0; charID < args.SpecialLetter.Length; charID++)
            {
                switch(charID)
                {
                    // Only code 5 gets a prebuilt label; other codes are left untouched in
                    // redrawnSpecialCharacter.
                    case 5:     // code for “bullet”
                        redrawnSpecialCharacter[charID] = new Label
                                                              {
                                                                  Width = 15.2,
                                                                  Height = 23.5,
                                                                  Content = "ü",
                                                                  Foreground = new SolidColorBrush(Foreground),
                                                                  Padding = new Thickness(0.5),
                                                                  FontWeight = FontWeights.UltraBold,
                                                                  Background = new SolidColorBrush(Background),
                                                                  FontSize = 19,
                                                                  FontFamily = new FontFamily("Courier New"),
                                                                  HorizontalContentAlignment =
                                                                      HorizontalAlignment.Center,
                                                                  VerticalContentAlignment = VerticalAlignment.Stretch,
                                                                  VerticalAlignment = VerticalAlignment.Stretch,
                                                                  HorizontalAlignment = HorizontalAlignment.Stretch
                                                              };
                        break;
                }
            }
        }

        /// <summary>
        /// A click must reach the device as a full press followed by a release, otherwise the
        /// button stays held.
        /// </summary>
        private void SendKeystroke(Key key)
        {
            client.SetButton(this, new TerminalButtonEventArgs
                                       {
                                           ButtonName = KeyboardToClient.TerminalButtonName(key, feeder.Handheld.KeyboardType),
                                           ButtonStatus = TerminalButtonState.PRESSED,
                                           GuidTerminal = feeder.Guid
                                       });
 
            client.SetButton(this, new TerminalButtonEventArgs // "key" is "up"
                           {
                               ButtonName = KeyboardToClient.TerminalButtonName(key, feeder.Handheld.KeyboardType),
                               ButtonStatus = TerminalButtonState.RELEASED,
                               GuidTerminal = feeder.Guid
                           });
        }

        /// <summary>
        /// Moves the device's highlight to the clicked row by sending Up or Down once per row of
        /// distance, e.g. selected 5 and target 2 gives three Up presses.
        /// </summary>
        [MediatorMessageSink("MoveToMenuItem")]
        private void MoveToMenuItem(RowOfDisplayViewModel clickedRow)
        {
            // Every screen hears the message; only the one that holds the row acts on it.
            if (!rows.Contains(clickedRow))
            {
                return;
            }
            Int32 targetRow = clickedRow.RowNumber;

            // With no known selection, selectedRow is -1, so the difference is negative and Down
            // is sent targetRow + 1 times.
            Int32 numberOfKeystrokes = selectedRow - targetRow;

            // A zero difference sends nothing because the target is already selected.
            for (int i = 0; i < Math.Abs(numberOfKeystrokes); i++)
            {
                if (numberOfKeystrokes > 0)
                {
                    Mediator.Instance.NotifyColleagues("SendKeyStroke", new Tuple<Key, TerminalButtonState, ScreenOfDisplayViewModel>(Key.Up, TerminalButtonState.PRESSED, this));
                    Mediator.Instance.NotifyColleagues("SendKeyStroke", new Tuple<Key, TerminalButtonState, ScreenOfDisplayViewModel>(Key.Up, TerminalButtonState.RELEASED, this));
                }
                else if (numberOfKeystrokes < 0)
                {
                    Mediator.Instance.NotifyColleagues("SendKeyStroke", new Tuple<Key, TerminalButtonState, ScreenOfDisplayViewModel>(Key.Down, TerminalButtonState.PRESSED, this));
                    Mediator.Instance.NotifyColleagues("SendKeyStroke", new Tuple<Key, TerminalButtonState, ScreenOfDisplayViewModel>(Key.Down, TerminalButtonState.RELEASED, this));
                }
            }
        }

        /// <summary>
        /// Enter opens the submenu of the selected row; the row number is not needed since the
        /// device acts on its current selection.
        /// </summary>
        [MediatorMessageSink("DoubleClickItem")]
        private void DoubleClickItem(RowOfDisplayViewModel clickedRow)
        {
            if (!rows.Contains(clickedRow))
            {
                return;
            }

            Mediator.Instance.NotifyColleagues("SendKeyStroke", new Tuple<Key, TerminalButtonState, ScreenOfDisplayViewModel>(Key.Return, TerminalButtonState.PRESSED, this));
            Mediator.Instance.NotifyColleagues("SendKeyStroke", new Tuple<Key, TerminalButtonState, ScreenOfDisplayViewModel>(Key.Return, TerminalButtonState.RELEASED, this));
        }
    }
}
