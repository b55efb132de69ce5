/*
 * Runs RevoxClient against revox_device.RevoxDevice on a background thread over loopback. Each
 * client delegate turns its callback into a text event in one blocking queue, and display bitmaps
 * go to another. Tests trigger keys or room changes and then take from these queues with a
 * five-second limit. Events are consumed as they are read, so each wait only sees what arrived
 * after the previous match.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using hs_client_quad_revox;
using Xunit;

namespace tests
{
	/// <summary>
	/// RevoxClient against the device stand-in on a free loopback port, set going the way
	/// CQuadRevox.run and show do.
	/// </summary>
	public class RevoxClientTests : IDisposable
	{
		readonly int myPort;
		readonly RevoxClient myRevox;
		readonly BlockingCollection<string> myEvents = new BlockingCollection<string>();
		readonly BlockingCollection<Bitmap> myImages = new BlockingCollection<Bitmap>();

		public RevoxClientTests()
		{
			// Binding port 0 lets the system pick a free port. The listener is stopped again so
			// the device can bind that port itself.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			myPort = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();

			myRevox = new RevoxClient("127.0.0.1", myPort, myImages.Add);
			myRevox.dlgUpdateRoomList = () => myEvents.Add("rooms");
			myRevox.dlgChangeRoomName = name => myEvents.Add("name " + name);
			myRevox.dlgChangeRoomType = type => myEvents.Add("type " + type);
			myRevox.dlgDisplayVisible = on => myEvents.Add("display " + on);
			myRevox.dlgChangeJogMode = jog => myEvents.Add("jog " + jog);
			myRevox.dlgLogError = msg => myEvents.Add("error");
			myRevox.dlgReconnected = () => myEvents.Add("reconnected");
			myRevox.EnableTimer(false);
			myRevox.OpenMLib();
			myRevox.SetScale(360, 240);
			myRevox.SetColor(0x00ff00, 0x000080);
		}

		public void Dispose()
		{
			myRevox.EnableTimer(false);
			myRevox.Disconnect();
		}

		void startDevice()
		{
			// The arguments are the port and two rooms. The tests expect "Kitchen" to report type
			// 0 and "Bath:1" to report type 1.
			new Thread(() => revox_device.RevoxDevice.Main(new[] { myPort.ToString(), "Kitchen", "Bath:1" })) { IsBackground = true }.Start();
			// Polls up to 100 times at 50 ms, about five seconds, until a connection is accepted.
			// If it never is, this returns silently and the later waits fail instead.
			for (int i = 0; i < 100; i++) {
				try {
					new TcpClient("127.0.0.1", myPort).Close();
					return;
				}
				catch (SocketException) {
					Thread.Sleep(50);
				}
			}
		}

		void connect()
		{
			startDevice();
			myRevox.Connect();
			myRevox.EnableTimer(true);
		}

		void waitFor(string _event)
		{
			string seen;
			// Skips any non-matching events and returns on the first match. It fails once no event
			// arrives for five seconds.
			while (myEvents.TryTake(out seen, 5000))
				if (seen == _event)
					return;
			Assert.Fail("no event " + _event);
		}

		Bitmap nextImage()
		{
			Bitmap bmp;
			Assert.True(myImages.TryTake(out bmp, 5000), "no display image");
			return bmp;
		}

		static int[] pixels(Bitmap _bmp)
		{
			int[] result = new int[_bmp.Width * _bmp.Height];
			for (int y = 0; y < _bmp.Height; y++)
				for (int x = 0; x < _bmp.Width; x++)
					result[y * _bmp.Width + x] = _bmp.GetPixel(x, y).ToArgb() & 0xffffff;
			return result;
		}

		[Fact]
		public void ConnectReadsTheRooms()
		{
			connect();
			Assert.Equal(new[] { "Kitchen", "Bath" }, myRevox.RoomList.Select(r => r.Name));
		}

		[Fact]
		public void SelectingALocalRoomRaisesItsNameAndType()
		{
			connect();
			waitFor("type 0");
			myRevox.SelectRoom("Bath");
			waitFor("name Bath");
			waitFor("type 1");
		}

		[Fact]
		public void PowerToggleSwitchesTheDisplay()
		{
			connect();
			waitFor("display True");
			myRevox.TogglePower();
			waitFor("display False");
			Assert.False(myRevox.GetPowerState());
			myRevox.TogglePower();
			waitFor("display True");
			Assert.True(myRevox.GetPowerState());
		}

		[Fact]
		public void VolumeKeyHandsOutANewDisplay()
		{
			connect();
			int[] before = pixels(nextImage());
			myRevox.VolumeUp();
			Bitmap bmp = nextImage();
			int[] after = pixels(bmp);

			Assert.Equal(new Size(360, 240), bmp.Size);
			// The top-left pixel must have the background colour from SetColor, and the foreground
			// colour must appear somewhere.
			Assert.Equal(0x000080, after[0]);
			Assert.Contains(0x00ff00, after);
			Assert.NotEqual(before, after);
		}

		[Fact]
		public void KeysReachTheDevice()
		{
			connect();
			int[] before = pixels(nextImage());
			foreach (Action key in new Action[] { () => myRevox.Softkey(7), () => myRevox.Softkey(0), myRevox.KeySource, myRevox.KeyAmp, myRevox.VolumeDown }) {
				key();
				// Every key must produce a new image that differs from the one before it.
				int[] after = pixels(nextImage());
				Assert.NotEqual(before, after);
				before = after;
			}

			myRevox.KeyTimer();
			waitFor("jog True");
			myRevox.KeyLocal();
			myRevox.KeyLocal();
			waitFor("jog False");
			myRevox.KeySetup();
			waitFor("jog True");

			myRevox.SystemPowerOff();
			waitFor("display False");
		}

		[Fact]
		public void ConnectsByItselfOnceTheDeviceStarts()
		{
			// With no device listening, Connect reports an error and the room list stays empty.
			// The client must then reconnect by itself once the device starts.
			myRevox.Connect();
			waitFor("error");
			Assert.Empty(myRevox.RoomList);

			startDevice();
			waitFor("reconnected");
			Assert.Equal(2, myRevox.RoomList.Count);
		}
	}
}
