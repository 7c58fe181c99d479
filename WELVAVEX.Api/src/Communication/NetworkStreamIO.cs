/*
 * Bridges one TCP client on port 9001 to a DeviceStream. A BackgroundWorker accepts the client in
 * HandleStream, then loops, moving up to 64 bytes per pass from the socket to Stream and from
 * Stream back to the socket. It stops when Sharing turns off, Stream closes or the client
 * disconnects. The Sharing setter starts and stops the listener and worker, and the completion
 * handler restarts the worker while Sharing stays on. Stream must be assigned and opened by the
 * caller before bytes flow. OpenDevice and CloseDevice separately handle an outgoing host:port
 * connection.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.ComponentModel;

namespace WELVAVEX.Api.Communication
{
    /// <summary>
    /// Mit dieser Klasse kann von auf den verbundenen Streams erhaltenen bzw. erhalten werden
    /// </summary>
    public class NetworkStreamIO
    {
        private static int TCP_PORT = 9001;
        TcpListener Server;
        public BackgroundWorker worker;
        public DeviceStream Stream;
        public bool HasClient;
        public TcpClient Client;

        /// <summary>
        /// Mit dieser Funktion aktivieren bzw. deaktivieren Sie den Server 
        /// und somit den Datenaustausch mit den verbundenen Netzwerkgeräten
        /// </summary>
        public bool Sharing
        {
            // Turning off stops the listener first, which makes a blocking AcceptTcpClient throw
            // so HandleStream returns; the relay loop itself ends because it tests Sharing.
            // Turning on starts the listener and worker only while the worker is idle, so repeated
            // true assignments never start a second run.
            set
            {
                sharing = value;
                if (!value && worker != null)
                {
                    Server.Stop();
                    worker.CancelAsync();
                }
                if (value && !worker.IsBusy)
                {
                    Server.Start();
                    worker.RunWorkerAsync();
                }
            }
            get
            {
                return this.sharing;
            }
        }

        private bool sharing;

        /// <summary>
        /// Mit dieser Funktion starten Sie den Server
        /// </summary>
        public NetworkStreamIO()
        {
            // The listener starts here, but the Sharing = false at the end of the constructor
            // stops it again. A new instance stays idle until Sharing is set to true.
            Server = new TcpListener(System.Net.IPAddress.Any, TCP_PORT);
            Server.Start();
            // Wir benutzen einen BackgroundWorker um die Daten an zugehörige
            // Netzwerkgeräte zu senden bzw. von ihnen zu empfangen
            worker = new BackgroundWorker();
            // der BackgroundWorker kann einfach stoppen (abbrechen)
            worker.WorkerSupportsCancellation = true;
            // DoWork wird aufgerufen wenn der Worker gestartet wird
            worker.DoWork += new DoWorkEventHandler(HandleStream);
            // Starte den Server nochmals wenn er unerwartet geschlossen wird
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                // Restarts the worker after each client session so a new client can connect while
                // Sharing is on. HandleStream never sets e.Cancel, so Sharing alone decides.
                if (Sharing && !e.Cancelled)
                {
                    // Starten Sie den Thread komplett neu
                    worker.RunWorkerAsync();
                    Server.Start();
                }
            };
            // Server deaktivieren
            Sharing = false;
            // Noch kein Client verbunden
            this.HasClient = false;
        }

        /// <summary>
        /// Mit dieser Funktion schließen Sie den Stream und somit die Kommunikation
        /// zwischen zwei Netzwerkgeräten
        /// </summary>
        public void Close()
        {
            // Server schließen und den verbundenen Client freigeben
            Sharing = false;
        }

        /// <summary>
        /// Diese Funktion konvertiert das übergebene Byte-Array in einen String 
        /// und die Streams in eine lesbare Textversion
        /// </summary>
        /// <param name="pref">Präfix für die Konsolenausgabe</param>
        /// <param name="bytes">Byte-Array</param>
        /// <param name="length">Länge des Byte-Array</param>
        public void PrintByteArray(string pref, byte[] bytes, int length)
        {
            // Prints only the first length bytes in decimal, each followed by a comma. For bytes
            // {1, 2} and length 2, the output is pref followed by byte[] { 1, 2, }.
            StringBuilder bytearr = new StringBuilder("byte[] { ");
            for (int i = 0; i < length; i++)
            {
                bytearr.Append(bytes[i] + ", ");
            }
            bytearr.Append("}");

            System.Console.WriteLine(pref + bytearr.ToString());
        }

        /// <summary>
        /// Diese Funktion prüft ob der TcpClient noch Daten senden oder empfangen kann
        /// </summary>
        public bool IsConnected(TcpClient client)
        {
            try
            {
                // Poll with a 1 microsecond wait reports readable both when data is waiting and
                // when the peer has closed. Readable with nothing available therefore means closed
                // and yields false, as does a SocketException.
                return !(client.Client.Poll(1, SelectMode.SelectRead) && client.Client.Available == 0);
            }
            catch (SocketException) { return false; }
        }

        /// <summary>
        /// Dieses Ereignis wird aufgerufen wenn der Thread für den Datenaustausch gestartet wird
        /// Es verbirgt sich hinter dem Thread die eigentliche Datenvermittlung von einem externen
        /// Netzwerkgerät zu Cassy bzw vice versa.
        /// </summary>
        private void HandleStream(object sender, DoWorkEventArgs e)
        {
            TcpClient client;
            // AcceptTcpClient blocks until a client connects; stopping the listener makes it
            // throw, and the catch ends this run with HasClient false.
            try
            {
                //+-----------------------+
                //+ Daten übertragung hier +
                //+-----------------------+

                //Gebe uns den Client gewahr
                client = Server.AcceptTcpClient();
                //0,5 Sekunden lang auf Daten warten
                client.ReceiveTimeout = 500;

            }
            catch (Exception)
            {
                this.HasClient = false;
                return;
            }

            this.HasClient = true;
            this.Client = client;
            System.Net.Sockets.NetworkStream tcpStream = client.GetStream();

            //byte Array auf 64 Bytes setzen
            Byte[] buffComputer = new Byte[64];
            Byte[] buffCassy = new Byte[64];

            int count;

            //Solange es einen Client gibt...
            while ((Stream == null || !Stream.IsOpen) && Sharing) ;
            // The empty loop just before spins without sleeping until Stream is assigned and open,
            // or Sharing goes false. Because Sharing is tested first here, Stream.IsOpen is not
            // evaluated when that spin ended through sharing being turned off.
            while (Sharing && Stream.IsOpen && IsConnected(client))
            {
                //Wenn genug verfügbare Bytes vorhanden...
                if (client.Available > 0)
                {
                    try
                    {
                        // Socket to device: only positive read counts are forwarded. Read failures
                        // are logged, and the loop continues.
                        if ((count = tcpStream.Read(buffComputer, 0, buffComputer.Length)) > 0)
                        {
                            //Holen von den verbundenen Netzwerkgerät
                            Stream.Write(buffComputer, 0, count);
                        }
                    }
                    catch (IOException)
                    {
                        Console.WriteLine("Read failure!");
                    }
                    catch (NullReferenceException) { }
                }

                // Device to socket: Stream is read on every pass, whether or not the socket had
                // data. A failed read sets count to 0, so nothing is sent.
                try
                {
                    //Schreiben an dem verbundenen Netzwerkgerät
                    count = Stream.Read(buffCassy, 0, buffCassy.Length);

                }
                catch (IOException)
                {
                    Console.WriteLine("Write failure!");
                    count = 0;
                }
                catch (NullReferenceException) { count = 0; }

                // A failed socket write turns Sharing off, which stops the listener and ends the
                // loop at its next test.
                try
                {
                    if (count > 0)
                    {
                        //Schreiben an das Netzwerkgerät
                        tcpStream.Write(buffCassy, 0, count);
                    }
                }
                catch (IOException) { this.Sharing = false; }
                catch (NullReferenceException) { }
            }

            this.HasClient = false;
            tcpStream.Flush();
            if (Stream != null)
                Stream.Flush();
            client.Close();
            Client = null;
        }

        /// <summary>
        /// dev.Desc is read as host:port; for host:9001 the tokens are host and 9001. A missing
        /// port, a non-numeric port and a failed connect all surface as CommunicationException with
        /// CANNOT_OPEN.
        /// </summary>
        public DeviceStream OpenDevice(DeviceNode dev)
        {
            string[] tokens = ((string)dev.Desc).Split(':');
            TcpClient client;
            try
            {
                client = new TcpClient(tokens[0], int.Parse(tokens[1]));
            }
            catch (Exception)
            {
                throw new CommunicationException(CommunicationError.CANNOT_OPEN);
            }
            
            return new WELVAVEX.Api.Communication.NetworkStream(client);
        }

        /// <summary>
        /// Any exception, including node.Stream not being a NetworkStream, is swallowed, so this
        /// call never reports failure.
        /// </summary>
        public void CloseDevice(DeviceNode node)
        {
            try
            {
                var client = (WELVAVEX.Api.Communication.NetworkStream)node.Stream;
                client.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Modi die angezeigt werden können
        /// </summary>
        public enum Modi
        {
            /// <summary>
            /// Lokaler Betrieb
            /// </summary>
            Local,
            /// <summary>
            /// Remote Betrieb
            /// </summary>
            Streaming
        };
    }
}
