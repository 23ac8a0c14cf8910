namespace SyteLix.NetTerminal
{
    using System.Text;

    /// <summary>
    /// Turns the terminal's character bytes into Unicode. Bytes below 0x80 are ASCII, control codes
    /// included, which the app draws as symbols and special letters. The upper half follows the
    /// code page that the terminal selects (sub-function 06): 0 is Western (1252), 1 is Central
    /// European (1250).
    /// </summary>
    public class NetTerminalEncoder
    {
        private static readonly int[] WindowsCodePages = { 1252, 1250 };

        private Encoding encoding;
        private int codePage;

        public NetTerminalEncoder()
        {
            this.CodePage = 0;
        }

        /// <summary>
        /// Gets or sets the terminal's code page byte. An unknown value selects Western.
        /// </summary>
        public int CodePage
        {
            get
            {
                return this.codePage;
            }

            set
            {
                this.codePage = value;
                int index = (value >= 0 && value < WindowsCodePages.Length) ? value : 0;
                this.encoding = Encoding.GetEncoding(WindowsCodePages[index]);
            }
        }

        public char AsciiToUnicode(byte letter)
        {
            if (letter < 0x80)
            {
                return (char)letter;
            }

            return this.encoding.GetChars(new byte[] { letter })[0];
        }
    }
}
