// STAND-IN for the Revox multiroom device, so that RevoxClient has something to talk to. It is not
// the device: it keeps a plain state and makes its display text from that state.
//
// Start: mono revox_device.exe <port> <room>[:1] ...   (":1" marks a local room)
// It listens on 127.0.0.1 only. Protocol, one request line and one reply line (UTF-8):
//   STATUS      -> power|jog|room type|room|room;room;...|display line|display line|...
//                  power and jog are 0 or 1, room type 1 is a local room; no display lines while
//                  the current room is off
//   ROOM name   -> OK, or ERR unknown room
//   KEY key     -> OK, or ERR unknown key. Keys: SOFT1..SOFT8 (preset), POWER (current room on/off),
//                  TIMER, LOCAL, SETUP (open or close that menu; jog mode while a menu is open),
//                  VOLUP, VOLDOWN (volume, or the menu item in jog mode), SOURCE, AMP, ALLOFF
//                  (every room off)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace revox_device
{
	public class RevoxDevice
	{
		static readonly string[] SOURCES = { "FM", "DAB", "CD", "Server" };

		readonly List<string> myRooms = new List<string>();
		readonly List<bool> myLocal = new List<bool>();
		readonly List<bool> myPower = new List<bool>();
		int myRoom = 0;
		int myVolume = 20;
		int mySource = 0;
		int myPreset = 1;
		bool myAmp = true;
		string myMenu = null;
		int myMenuItem = 1;

		public static void Main(string[] args)
		{
			if (args.Length < 2) {
				Console.WriteLine("usage: revox_device.exe <port> <room>[:1] ...");
				return;
			}

			RevoxDevice device = new RevoxDevice();
			foreach (string room in args.Skip(1)) {
				device.myRooms.Add(room.EndsWith(":1") ? room.Substring(0, room.Length - 2) : room);
				device.myLocal.Add(room.EndsWith(":1"));
				device.myPower.Add(true);
			}

			TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
			listener.Start();
			Console.WriteLine("Revox stand-in listening on 127.0.0.1:" + args[0]);
			while (true) {
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => device.serve(client)) { IsBackground = true }.Start();
			}
		}

		void serve(TcpClient _client)
		{
			try {
				using (_client) {
					StreamReader reader = new StreamReader(_client.GetStream(), Encoding.UTF8);
					StreamWriter writer = new StreamWriter(_client.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
					string line;
					while ((line = reader.ReadLine()) != null) {
						lock (this)
							writer.WriteLine(answer(line));
					}
				}
			}
			catch (IOException) {}
		}

		string answer(string _line)
		{
			string[] parts = _line.Split(new[] { ' ' }, 2);
			string arg = parts.Length > 1 ? parts[1] : "";
			switch (parts[0]) {
				case "STATUS":
					return status();
				case "ROOM":
					if (!myRooms.Contains(arg))
						return "ERR unknown room";
					myRoom = myRooms.IndexOf(arg);
					myMenu = null;
					return "OK";
				case "KEY":
					return key(arg) ? "OK" : "ERR unknown key";
			}
			return "ERR unknown request";
		}

		bool key(string _key)
		{
			int preset;
			switch (_key) {
				case "POWER":
					myPower[myRoom] = !myPower[myRoom];
					myMenu = null;
					break;
				case "ALLOFF":
					for (int i = 0; i < myPower.Count; i++)
						myPower[i] = false;
					myMenu = null;
					break;
				case "TIMER":
				case "LOCAL":
				case "SETUP":
					myMenu = myMenu == _key ? null : _key;
					myMenuItem = 1;
					break;
				case "VOLUP":
					if (myMenu != null)
						myMenuItem++;
					else
						myVolume = Math.Min(myVolume + 1, 50);
					break;
				case "VOLDOWN":
					if (myMenu != null)
						myMenuItem = Math.Max(myMenuItem - 1, 1);
					else
						myVolume = Math.Max(myVolume - 1, 0);
					break;
				case "SOURCE":
					mySource = (mySource + 1) % SOURCES.Length;
					myPreset = 1;
					break;
				case "AMP":
					myAmp = !myAmp;
					break;
				default:
					if (!_key.StartsWith("SOFT") || !int.TryParse(_key.Substring(4), out preset) || preset < 1 || preset > 8)
						return false;
					myPreset = preset;
					break;
			}
			return true;
		}

		string status()
		{
			bool on = myPower[myRoom];
			List<string> fields = new List<string> {
				on ? "1" : "0", myMenu != null ? "1" : "0", myLocal[myRoom] ? "1" : "0",
				myRooms[myRoom], string.Join(";", myRooms)
			};
			if (on && myMenu != null) {
				fields.Add(myMenu);
				fields.Add("Item " + myMenuItem);
			}
			else if (on) {
				fields.Add(myRooms[myRoom]);
				fields.Add(SOURCES[mySource] + " Preset " + myPreset);
				fields.Add("Volume " + myVolume);
				fields.Add(myAmp ? "Amp on" : "Amp off");
			}
			return string.Join("|", fields);
		}
	}
}
