namespace SyteLix.Communication.FeederDatabaseProtocol
{
    /// <summary>
    /// Order matches the def file sections: block, feed, device, notes and drinker data.
    /// </summary>
    public enum DataSetType
    {
        BLOCK_DATEN,
        KRAFT_FUTTER,
        GERAETE_DATEN,
        NOTIZEN,
        TRAENKE_DATEN,
        // Names under which the commands and the backup file know block data (letter 'b'/'B').
        STALLBEACHTUNG_DATEN = BLOCK_DATEN,
        KRAFT_FUTTER_SCHUETTUNG_1 = BLOCK_DATEN,
        TRAENKE_ANLAGE = BLOCK_DATEN
    }
}
