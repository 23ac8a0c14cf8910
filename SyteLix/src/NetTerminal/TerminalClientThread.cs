using System.Threading;

namespace SyteLix.NetTerminal
{
    /// <summary>
    /// Stellt einen TerminalClient bereit.
    /// </summary>
    public class TerminalClientThread
    {
        /// <summary>
        /// Thread der aufgebaut wird.
        /// </summary>
        private Thread workerThread;

        /// <summary>
        /// Thread wird recht schnell ausgeführt, deswegen ist es wichtig ein flag zu haben, das auch 
        /// wirklich auf den Wert zugreift.
        /// </summary>
        private volatile bool closeThread = false;

        /// <summary>
        /// Abfrage, ob der Client noch verbunden ist.
        /// </summary>
        public bool IsConnected
        {
            get 
            {
                // True only while the worker loop runs, not while the client is connected as such.
                return (workerThread != null) && workerThread.IsAlive;
            }
        }

        /// <summary>
        /// Aufbau der Verbindung.
        /// </summary>
        /// <param name="client">Client von dem die Verbingung aufgebaut werden soll.</param>
        public void Connect(TerminalClient client)
        {
            // A loop that was asked to close ends first, because its end closes the client. The
            // flag is reset here, so a Close with no loop running does not stop the new loop.
            if (closeThread && workerThread != null)
            {
                workerThread.Join();
            }

            closeThread = false;
            // If client.Connect throws, no thread is started.
            client.Connect();
            this.StartThread(client);
        }

        /// <summary>
        /// Beendet den Thread.
        /// </summary>
        public void Close()
        {
            // Only asks the worker to stop and returns at once. The loop ends after the current
            // ProcessMessage and sleep; volatile makes this write visible to the worker.
            closeThread = true;
        }

        /// <summary>
        /// Startet den Thread.
        /// </summary>
        /// <param name="client">Client von dem der Thread ausgeführt werden soll.</param>
        private void StartThread(TerminalClient client)
        {
            workerThread = new Thread(delegate(object dummyObject)
            {
                try
                {
                    while (!closeThread)
                    {
                        if (!client.ProcessMessage())
                        {
                            break;
                        }

                        // The 10 ms pause keeps the loop from spinning.
                        System.Threading.Thread.Sleep(10);
                    }
                }
                finally
                {
                    // The client is closed here also when ProcessMessage returns false or throws.
                    client.Close();
                }
            });

            workerThread.Start();
        }
    }
}
