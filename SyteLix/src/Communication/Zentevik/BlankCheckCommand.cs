namespace SyteLix.Communication.Zentevik
{
    using System;
    using System.Threading;

    /// <summary>
    /// Blank check sectors.
    /// </summary>
    public class BlankCheckCommand : IZentevikCommand
    {
        private uint offset;
        private uint value;

        private ISPReturnCode ispReturnCode;

        public ISPReturnCode ReturnCode
        {
            get
            {
                return ispReturnCode;
            }
        }

        /// <summary>
        /// Erste Sektornummer, die geprüft werden soll.
        /// </summary>
        public int StartSector
        {
            get;
            set;
        }

        /// <summary>
        /// Letzte Sektornummer, die geprüft werden soll.
        /// </summary>
        public int EndSector
        {
            get;
            set;
        }

        /// <summary>
        /// Gibt Offset an zum ersten Wort das nicht leer ist. 
        /// Gültig bei IspReturnCode == SECTOR_NOT_BLANK.
        /// </summary>
        public uint Offset
        {
            get
            {
                return offset;
            }
        }

        /// <summary>
        /// Gibt Wert an, der im Flash nicht leer ist. 
        /// Gültig bei IspReturnCode == SECTOR_NOT_BLANK.
        /// </summary>
        public uint Value
        {
            get
            {
                return value;
            }
        }

        public void ProcessCommand(ZentevikProtocolClient client)
        {
            string str = string.Empty;
            int state = 0;

            // The code stays UNKNOWN_ERROR until a reply line is parsed.
            ispReturnCode = ISPReturnCode.UNKNOWN_ERROR;

            while (true)
            {
                if (state == 0)
                {
                    // Kommando schicken
                    str = string.Format("I {0} {1}", StartSector, EndSector);
                    client.WriteLine(str);
                    state = 1;
                }
                else
                    if (state == 1)
                    {
                        // Darauf warten was ich als Antwort bekomme
                        int returnCode = 0;

                        str = client.ReadLine();

                        // A non-numeric reply, such as an echoed command line, is mapped to -1,
                        // UNKNOWN_ERROR. The offset and value lines below fall back to 0 instead.
                        try
                        {
                            returnCode = Convert.ToInt32(str);
                        }
                        catch (FormatException)
                        {
                            returnCode = -1;
                        }
                        ispReturnCode = (ISPReturnCode)returnCode;

                        // Any code other than SECTOR_NOT_BLANK ends the command. Offset and Value
                        // are only read, and only valid, in that case.
                        if (ispReturnCode != ISPReturnCode.SECTOR_NOT_BLANK)
                        {
                            break;
                        }

                        state = 2;
                    }
                    else
                        if (state == 2)
                        {
                            // Sektor nicht leer, Offset des ersten nicht leeren Worts lesen
                            str = client.ReadLine();

                            try
                            {
                                offset = Convert.ToUInt32(str);
                            }
                            catch
                            {
                                offset = 0;
                            }

                            // Und welcher Wert
                            str = client.ReadLine();

                            try
                            {
                                value = Convert.ToUInt32(str);
                            }
                            catch
                            {
                                value = 0;
                            }

                            break;
                        }

                // Pauses 10 ms between the steps of the state machine.
                Thread.Sleep(10);
            }
        }
    }
}
