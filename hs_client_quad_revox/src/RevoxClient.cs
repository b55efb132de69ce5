using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace hs_client_quad_revox
{
    /// <summary>
    /// Callback für ein neues Bild des Revox-Displays; der Empfänger gibt es frei
    /// </summary>
    public delegate void DelegateM230Image(System.Drawing.Bitmap _bmp);

    /// <summary>
    /// ein Raum des Revox-Systems
    /// </summary>
    public class RevoxRoom
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Client zum Revox-Gerät. Talks to the device over TCP, one request line and one reply line
    /// (UTF-8):
    ///   STATUS      -> power|jog|room type|room|room;room;...|display line|display line|...
    ///                  (power and jog 0 or 1, room type 1 for a local room)
    ///   ROOM name   -> OK
    ///   KEY key     -> OK, key one of SOFT1..SOFT8 POWER TIMER LOCAL SETUP VOLUP VOLDOWN SOURCE AMP ALLOFF
    /// A refused request is answered with ERR and a reason.
    /// </summary>
    public class RevoxClient
    {
        private const int UPDATE_INTERVAL = 200;
        private const int REPEAT_INTERVAL = 1000;

        // Callbacks; they are raised outside the lock on the connection.
        public Action dlgUpdateRoomList;
        public Action<string> dlgChangeRoomName;
        public Action<int> dlgChangeRoomType;
        public Action<bool> dlgDisplayVisible;
        public Action<bool> dlgChangeJogMode;
        public Action<string> dlgLogInfo;
        public Action<string> dlgLogError;
        // raised when the repeat timer has re-established a lost or failed connection
        public Action dlgReconnected;

        private string myIPAddress;
        private int myPort;
        private DelegateM230Image myImage;
        private readonly object myLock = new object();
        private readonly object myUpdateLock = new object();
        private TcpClient myClient = null;
        private StreamReader myReader = null;
        private StreamWriter myWriter = null;
        private Timer myUpdateTimer;
        private Timer myRepeatTimer;
        private volatile bool myTimerOn = false;
        private volatile bool myRepeatOn = false;
        // last status seen by the update timer; null after connecting, so that all is raised once
        private volatile string[] myLastStatus = null;
        private FontFamily myFontFamily = null;
        private int myWidth = 360;
        private int myHeight = 240;
        private Color myForeColor = Color.White;
        private Color myBackColor = Color.Black;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public RevoxClient(string _ipAddress, int _port, DelegateM230Image _image)
        {
            myIPAddress = _ipAddress;
            myPort = _port;
            myImage = _image;
            RoomList = new List<RevoxRoom>();
            myUpdateTimer = new Timer(onUpdateTimer);
            myRepeatTimer = new Timer(onRepeatTimer);
        }

        /// <summary>
        /// Räume des Geräts; each read gives a new list, the list itself is never changed
        /// </summary>
        public List<RevoxRoom> RoomList { get; private set; }

        /// <summary>
        /// verbindet zum Gerät und liest die Räume; on failure the repeat timer tries again
        /// </summary>
        public void Connect()
        {
            EnableRepeatTimer(!open());
        }

        /// <summary>
        /// trennt die Verbindung und beendet die Wiederholversuche
        /// </summary>
        public void Disconnect()
        {
            EnableRepeatTimer(false);
            lock (myLock)
            {
                close();
            }
        }

        /// <summary>
        /// schaltet den Update-Timer
        /// </summary>
        public void EnableTimer(bool _on)
        {
            myTimerOn = _on;
            myUpdateTimer.Change(_on ? UPDATE_INTERVAL : Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// schaltet den Timer für Verbindungsversuche
        /// </summary>
        public void EnableRepeatTimer(bool _on)
        {
            myRepeatOn = _on;
            myRepeatTimer.Change(_on ? REPEAT_INTERVAL : Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// bereitet das Zeichnen des Displays vor
        /// </summary>
        public void OpenMLib()
        {
            myFontFamily = FontFamily.GenericMonospace;
        }

        /// <summary>
        /// Größe der Display-Bitmaps
        /// </summary>
        public void SetScale(int _width, int _height)
        {
            myWidth = _width;
            myHeight = _height;
        }

        /// <summary>
        /// Schrift- und Hintergrundfarbe (0xRRGGBB)
        /// </summary>
        public void SetColor(int _foreground, int _background)
        {
            myForeColor = Color.FromArgb(255, Color.FromArgb(_foreground));
            myBackColor = Color.FromArgb(255, Color.FromArgb(_background));
        }

        /// <summary>
        /// gibt das aktuelle Display aus
        /// </summary>
        public void RefreshDisplay()
        {
            string[] status = readStatus();
            if (status != null)
                handOutDisplay(status);
        }

        /// <summary>
        /// liest die Räume neu
        /// </summary>
        public void RefreshRoomList()
        {
            string[] status = readStatus();
            if (status != null)
                RoomList = readRooms(status);
        }

        /// <summary>
        /// holt den Power-Status des aktuellen Raums
        /// </summary>
        public bool GetPowerState()
        {
            string[] status = readStatus();
            return status != null && status[0] == "1";
        }

        public void SelectRoom(string _name)
        {
            send("ROOM " + _name);
        }

        /// <summary>
        /// Softkey 0..7
        /// </summary>
        public void Softkey(int _key)
        {
            send("KEY SOFT" + (_key + 1));
        }

        public void TogglePower()
        {
            send("KEY POWER");
        }

        public void KeyTimer()
        {
            send("KEY TIMER");
        }

        public void KeyLocal()
        {
            send("KEY LOCAL");
        }

        public void KeySetup()
        {
            send("KEY SETUP");
        }

        public void VolumeUp()
        {
            send("KEY VOLUP");
        }

        public void VolumeDown()
        {
            send("KEY VOLDOWN");
        }

        public void KeySource()
        {
            send("KEY SOURCE");
        }

        public void KeyAmp()
        {
            send("KEY AMP");
        }

        public void SystemPowerOff()
        {
            send("KEY ALLOFF");
        }

        private void logInfo(string _msg)
        {
            if (dlgLogInfo != null)
                dlgLogInfo(_msg);
        }

        private void logError(string _msg)
        {
            if (dlgLogError != null)
                dlgLogError(_msg);
        }

        /// <summary>
        /// öffnet die Verbindung und liest die Räume
        /// </summary>
        private bool open()
        {
            string error = null;
            lock (myLock)
            {
                close();
                try
                {
                    myClient = new TcpClient();
                    myClient.Connect(myIPAddress, myPort);
                    NetworkStream stream = myClient.GetStream();
                    myReader = new StreamReader(stream, Encoding.UTF8);
                    myWriter = new StreamWriter(stream, new UTF8Encoding(false));
                    myWriter.NewLine = "\n";
                    myWriter.AutoFlush = true;
                    myLastStatus = null;
                }
                catch (Exception ex)
                {
                    close();
                    error = ex.Message;
                }
            }

            if (error != null)
            {
                logError("Revox " + myIPAddress + ":" + myPort + " not reached: " + error);
                return false;
            }

            logInfo("Revox " + myIPAddress + ":" + myPort + " connected");
            RefreshRoomList();
            return true;
        }

        private void close()
        {
            if (myClient != null)
                myClient.Close();
            myClient = null;
            myReader = null;
            myWriter = null;
        }

        /// <summary>
        /// sends one request and returns the reply, or null when not connected or the connection
        /// is lost; then the repeat timer takes over
        /// </summary>
        private string request(string _request)
        {
            string reply = null;
            lock (myLock)
            {
                if (myClient == null)
                    return null;

                try
                {
                    myWriter.WriteLine(_request);
                    reply = myReader.ReadLine();
                }
                catch (Exception)
                {
                }

                if (reply == null)
                    close();
            }

            if (reply == null)
            {
                logError("Revox " + myIPAddress + ":" + myPort + " connection lost");
                EnableRepeatTimer(true);
            }
            return reply;
        }

        private void send(string _request)
        {
            string reply = request(_request);
            if (reply != null && reply.StartsWith("ERR"))
                logError("Revox " + _request + ": " + reply);
        }

        /// <summary>
        /// STATUS split into its fields, or null
        /// </summary>
        private string[] readStatus()
        {
            string reply = request("STATUS");
            if (reply == null || reply.StartsWith("ERR"))
                return null;
            return reply.Split('|');
        }

        private static List<RevoxRoom> readRooms(string[] _status)
        {
            List<RevoxRoom> rooms = new List<RevoxRoom>();
            foreach (string name in _status[4].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                rooms.Add(new RevoxRoom { Name = name });
            return rooms;
        }

        /// <summary>
        /// draws the display lines of a status into a new Bitmap and hands it out
        /// </summary>
        private void handOutDisplay(string[] _status)
        {
            if (myImage == null || myFontFamily == null)
                return;

            Bitmap bmp = new Bitmap(myWidth, myHeight);
            using (Graphics graphics = Graphics.FromImage(bmp))
            using (Font font = new Font(myFontFamily, myHeight / 8f, GraphicsUnit.Pixel))
            using (Brush brush = new SolidBrush(myForeColor))
            {
                graphics.Clear(myBackColor);
                for (int i = 5; i < _status.Length; i++)
                    graphics.DrawString(_status[i], font, brush, 4f, 4f + (i - 5) * font.Height);
            }
            myImage(bmp);
        }

        private static bool changed(string[] _last, string[] _status, int _field)
        {
            return _last == null || _last[_field] != _status[_field];
        }

        /// <summary>
        /// polls the device and raises a callback for each change
        /// </summary>
        private void onUpdateTimer(object _state)
        {
            if (Monitor.TryEnter(myUpdateLock))
            {
                try
                {
                    string[] status = readStatus();
                    string[] last = myLastStatus;
                    if (status != null)
                    {
                        myLastStatus = status;
                        if (changed(last, status, 4))
                        {
                            RoomList = readRooms(status);
                            if (dlgUpdateRoomList != null)
                                dlgUpdateRoomList();
                        }
                        if (changed(last, status, 3) && dlgChangeRoomName != null)
                            dlgChangeRoomName(status[3]);
                        if (changed(last, status, 2) && dlgChangeRoomType != null)
                            dlgChangeRoomType(int.Parse(status[2]));
                        if (changed(last, status, 0) && dlgDisplayVisible != null)
                            dlgDisplayVisible(status[0] == "1");
                        if (changed(last, status, 1) && dlgChangeJogMode != null)
                            dlgChangeJogMode(status[1] == "1");
                        if (last == null || string.Join("|", last, 5, last.Length - 5) != string.Join("|", status, 5, status.Length - 5))
                            handOutDisplay(status);
                    }
                }
                catch (Exception ex)
                {
                    logError(ex.ToString());
                }
                finally
                {
                    Monitor.Exit(myUpdateLock);
                }
            }

            if (myTimerOn)
                myUpdateTimer.Change(UPDATE_INTERVAL, Timeout.Infinite);
        }

        /// <summary>
        /// tries to connect again until it succeeds
        /// </summary>
        private void onRepeatTimer(object _state)
        {
            if (!myRepeatOn)
                return;

            try
            {
                if (open())
                {
                    EnableRepeatTimer(false);
                    if (dlgReconnected != null)
                        dlgReconnected();
                    return;
                }
            }
            catch (Exception ex)
            {
                logError(ex.ToString());
            }

            if (myRepeatOn)
                myRepeatTimer.Change(REPEAT_INTERVAL, Timeout.Infinite);
        }
    }
}
