namespace SyteLix.Communication.BTwo
{
    /// <summary>
    /// B2-Protokoll-Status.
    /// </summary>
    public enum BTwoCommandStatus
    {
        /// <summary>
        /// kein Befehl.
        /// </summary>
        NONE,

        /// <summary>
        /// Wiederholungsfehler.
        /// </summary>
        REPEAT_ERROR,

        /// <summary>
        /// Erfolgreiche Bearbeitung des Befehls.
        /// </summary>
        SUCCESS,

        /// <summary>
        /// falsche Befehlslänge (<LNGE> falsch).
        /// </summary>
        WRONG_MESSAGE_LENGTH,

        /// <summary>
        /// unbekannter Befehlscode (<CMD> falsch).
        /// </summary>
        WRONG_MESSAGE_COMMAND,

        /// <summary>
        /// falline Prüfsumme (<CHK> falsch).
        /// </summary>
        WRONG_CHECKSUM,	

        /// <summary>
        /// Positive quittung.
        /// </summary>
        POSITIVE_ACKNOWLEDGE,

        /// <summary>
        /// Negative Quittung.
        /// </summary>
        NEGATIVE_ACKNOWLEDGE,

        /// <summary>
        /// Nachrichten-Frame falsch; Anwendung bei "Flashloader"-geführten Befehlen m.d. CMD=0x27 bzw. 0x28.
        /// </summary>
        WRONG_MESSAGE_FRAME,

        /// <summary>
        /// Ungültiger Befehlscode; Anwendung bei "Flashloader"-geführten Befehlen m.d. CMD=0x27 bzw. 0x28.
        /// </summary>
        UNKNOWN_COMMAND,

        /// <summary>
        /// keine Antwort auf Request; Anwendung bei "Flashloader"-geführten Befehlen m.d. CMD=0x27 bzw. 0x28.
        /// </summary>
        NO_ANSWER,

        /// <summary>
        /// Der Flash ist erfolgreich neu flashed wurden; Anwendung bei "Flashloader"-geführten Befehlen m.d. CMD=0x27 bzw. 0x28.
        /// </summary>
        FLASH_SUCCESS,

        /// <summary>
        /// Zielverzeichnis kann nicht angelegt oder beschrieben werden; Anwendung bei "Flashloader"-geführten Befehlen m.d. CMD=0x27 bzw. 0x28.
        /// </summary>
        FLASH_FAILED,

        /// <summary>
        /// Falsche Parameter.
        /// </summary>
        WRONG_PARAMETER
    }
}
