namespace SyteLix.Communication.Zentevik
{
    using System;

    /// <summary>
    /// Defines the CopyRAMToFlashCommand to copy a block of memory from RAM to FLASH.
    /// </summary>
    public class CopyRAMToFlashCommand : IZentevikCommand
    {
        private ISPReturnCode ispReturnCode;

        /// <summary>
        /// Gets the return code.
        /// </summary>
        /// <value>The return code.</value>
        public ISPReturnCode ReturnCode
        {
            get
            {
                return this.ispReturnCode;
            }
        }

        /// <summary>
        /// Gets or sets the start RAM address, where should be written in flash.
        /// </summary>
        /// <value>The start RAM address.</value>
        public uint RAMAddress { get; set; }

        /// <summary>
        /// Gets or sets the start address in flash, in which should be written over RAM.
        /// </summary>
        /// <value>The start address in flash.</value>
        public uint FlashAddress { get; set; }

        /// <summary>
        /// Gets or sets the length in bytes.
        /// </summary>
        /// <value>The length in bytes.</value>
        public int Length { get; set; }
      
        /// <summary>
        /// Processes the command, which is specified in detail in the derived classes.
        /// </summary>
        /// <param name="client">The client.</param>
        public void ProcessCommand(ZentevikProtocolClient client)
        {
            string cmd = string.Empty;
            int state = 0;

            // ReturnCode stays UNKNOWN_ERROR if ReadLine throws before a reply is read.
            this.ispReturnCode = ISPReturnCode.UNKNOWN_ERROR;
            while (true)
            {
                if (state == 0)
                {
                    // Bootloader copy command "C <flash> <ram> <length>". The numbers are written
                    // in decimal, flash address first.
                    cmd = string.Format("C {0} {1} {2}", this.FlashAddress, this.RAMAddress, this.Length);
                    client.WriteLine(cmd);
                    state = 1;
                }
                else if (state == 1)
                {
                    int returnCode = 0;
                    cmd = client.ReadLine();
                    // A reply that is not a number, such as an echoed command line, is mapped
                    // to -1, UNKNOWN_ERROR, and that ends the command.
                    try
                    {
                        returnCode = Convert.ToInt32(cmd);
                    }
                    catch (FormatException)
                    {
                        returnCode = -1;
                    }
                    this.ispReturnCode = (ISPReturnCode)returnCode;
                    // BUSY replies are read again and again. The loop ends on the first other
                    // code, and there is no limit on how many BUSY replies it accepts.
                    if (this.ispReturnCode != ISPReturnCode.BUSY)
                    {
                        break;
                    }
                }
            }
        }
    }
}
