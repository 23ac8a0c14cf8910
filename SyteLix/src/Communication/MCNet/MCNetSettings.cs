namespace SyteLix.Communication.MCNet
{
    internal static class MCNetSettings
    {
        /// <summary>
        /// Sequence numbers run 0..31 in five bits, so counters wrap modulo 32.
        /// </summary>
        public static readonly int MAX_CAN_MESSAGE_IN_BUFFER = 31;      // maximale Anzahl in den Message-Buffer gehender Messages = Speichergröße = Zwischenspeicher
        public static readonly int MAX_BUFFER_SIZE = 4096;              // Maximale bytegröße für Befehle
        /// <summary>
        /// One CAN message holds 8 bytes: a header byte and 7 user bytes.
        /// </summary>
        public static readonly int CAN_MESSAGE_USER_DATA = 7;           // Anzahl der Protokoll-Nutzdaten in einer CAN-Message
        public static readonly int TRANSFER_DATA_DOWNLOAD_REQUEST_COMMAND_HEADER_LENGTH = 7;    // Länge des Headers des TransferData-Download-Request
        public static readonly int TRANSFER_DATA_DOWNLOAD_ANSWER_COMMAND_HEADER_LENGTH = 7;     // Länge des Headers des TransferData-Download-Answer
        public static readonly int TRANSFER_DATA_UPLOAD_ANSWER_COMMAND_HEADER_LENGTH = 8;       // Länge des Headers des TransferData-Upload-Answer
    }
}
