/*
 * Lists the five kinds of data set a definition file can describe.
 */
namespace SyteLix.Communication.FeederDatabaseProtocol
{
    public enum DataSetType
    {
        BLOCK_DATEN,
        KRAFT_FUTTER,
        GERAETE_DATEN,
        NOTIZEN,
        TRAENKE_DATEN
    }
}
