/*
 * Mirrors a networked Revox multiroom device on a touch panel page. A RevoxClient delivers display
 * bitmaps, room list changes, power, jog and room-type reports through delegates, and this class
 * turns them into WPF icons, buttons and an image on the host display canvas. onDesignData and
 * onProjectData fill the layout and connection settings. run creates the client, and it has to
 * come before show, which connects and builds the page; clear tears the page down and disconnects.
 * Client callbacks are marshalled onto the UI dispatcher before they touch any element. The page
 * switches between a room overview list and the device view, depending on the current room index.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.IO;
using hs_client_framework;

namespace hs_client_quad_revox
{
   /// <summary>
   /// Klasse zum Quad-Control
   /// </summary>
    public class CQuadRevox : IQuadContent
    {
        private int myId = 0;
        private string myTitel = "";
        private CQuadSubControl myRoomSelect = null;
        private CQuadListe myRoomList = null;
        /// <summary>
        /// Elements come in pairs: a data object parsed once from the design XML, and a live icon
        /// or button built from it when needed. The live one is null whenever it is not on screen,
        /// which the null checks before creation rely on.
        /// </summary>
        private CIconVectorData ico_FrameData = null;
        private CIconVector ico_Frame = null;
        private CIconVectorData ico_DisplayOnData = null;
        /// <summary>
        /// The _inverse variants are used instead of the plain ones when myInverse was set by the
        /// project data.
        /// </summary>
        private CIconVectorData ico_DisplayOnData_inverse = null;
        private CIconVector ico_DisplayOn = null;
        private CIconVectorData ico_DisplayOffData = null;
        private CIconVector ico_DisplayOff = null;
        private CIconVectorData ico_DisplayShadowData = null;
        private CIconVector ico_DisplayShadow = null;
        private CIconVectorData ico_LogoData = null;
        private CIconVectorData ico_LogoData_inverse = null;
        private CIconVector ico_Logo = null;
        private CIconVectorData ico_DotsULData = null;
        private CIconVectorData ico_DotsULData_inverse = null;
        private CIconVector ico_DotsUL = null;
        private CIconVectorData ico_DotsURData = null;
        private CIconVectorData ico_DotsURData_inverse = null;
        private CIconVector ico_DotsUR = null;
        private CIconVectorData ico_DotsDLData = null;
        private CIconVectorData ico_DotsDLData_inverse = null;
        private CIconVector ico_DotsDL = null;
        private CIconVectorData ico_DotsDRData = null;
        private CIconVectorData ico_DotsDRData_inverse = null;
        private CIconVector ico_DotsDR = null;
        private CButtonData myBtnSelectListData = null;
        private CButton myBtnSelectList = null;
        private CButtonData mySoftKey1Data = null;
        private CButtonData mySoftKey1Data_inverse = null;
        private CButton mySoftKey1 = null;
        private CButtonData mySoftKey2Data = null;
        private CButtonData mySoftKey2Data_inverse = null;
        private CButton mySoftKey2 = null;
        private CButtonData mySoftKey3Data = null;
        private CButtonData mySoftKey3Data_inverse = null;
        private CButton mySoftKey3 = null;
        private CButtonData mySoftKey4Data = null;
        private CButtonData mySoftKey4Data_inverse = null;
        private CButton mySoftKey4 = null;
        private CButtonData mySoftKey5Data = null;
        private CButtonData mySoftKey5Data_inverse = null;
        private CButton mySoftKey5 = null;
        private CButtonData mySoftKey6Data = null;
        private CButtonData mySoftKey6Data_inverse = null;
        private CButton mySoftKey6 = null;
        private CButtonData mySoftKey7Data = null;
        private CButtonData mySoftKey7Data_inverse = null;
        private CButton mySoftKey7 = null;
        private CButtonData mySoftKey8Data = null;
        private CButtonData mySoftKey8Data_inverse = null;
        private CButton mySoftKey8 = null;
        private CButtonData myPowerKeyData = null;
        private CButtonData myPowerOffKeyData = null;
        private CButton myPowerKey = null;
        private CButtonData myTimerKeyData = null;
        private CButtonData myLocalKeyData = null;
        private CButtonData mySetupKeyData = null;
        /// <summary>
        /// One button slot shared by the timer, local and setup looks; repaintMultifunctionKey
        /// decides which look is built into it.
        /// </summary>
        private CButton myTimerOrSetupKey = null;
        private CButtonData myVolDownKeyData = null;
        /// <summary>
        /// myVolUpKey and myVolDownKey show either the volume or the jog look, chosen by myJog, but
        /// both looks call onVolUpKeyClick and onVolDownKeyClick.
        /// </summary>
        private CButton myVolDownKey = null;
        private CButtonData myVolUpKeyData = null;
        private CButtonData myJogDownKeyData = null;
        private CButtonData myJogUpKeyData = null;
        private CButton myVolUpKey = null;
        private CButtonData mySourceKeyData = null;
        private CButton mySourceKey = null;
        private CButtonData myAmpKeyData = null;
        private CButton myAmpKey = null;
        private CButtonData mySystemPowerData = null;
        private CButton mySystemPower = null;
        /// <summary>
        /// Icon name taken from the design's icons element and attached to each room entry in the
        /// overview list.
        /// </summary>
        string myIconLogo = null;
        /// <summary>
        /// Read from the project's display element; it selects the inverse icon and button data and
        /// the colour pair passed to the client.
        /// </summary>
        bool myInverse = false;

        /// <summary>
        /// Clipping container for the device image; it is added to the host display when the device
        /// view is shown and removed when it is cleared.
        /// </summary>
        private Canvas myCanvas = null;
        private RevoxClient myRevox = null;
        /// <summary>
        /// Index into the client's room list. Both -1 and any value equal to or above the count
        /// mean the room overview, so with 3 rooms only 0, 1 and 2 open a device view.
        /// </summary>
        private int myAktRoom = 0;
        private int myAktRoomType = 0;        // = 0--> Standard Room; 1--> Local Room

        private Image myRevoxImage = null;
        /// <summary>
        /// Last display state reported by the client; it drives the active state of the
        /// multifunction key and the volume keys.
        /// </summary>
        private bool myDisplayVisible = false;
        /// <summary>
        /// Power state as last applied, stored even while the device view is hidden so
        /// onSetConfigState can use it.
        /// </summary>
        private bool myPowerOn = false;
        private bool myJog = false;
        /// <summary>
        /// True only between showRevox and clearRevox; the drawing helpers check it, so updates
        /// arriving while the room list is shown draw nothing.
        /// </summary>
        private bool myVisible = false;
        private bool myConfigState = false;
        /// <summary>
        /// Connection defaults, replaced by the settings element of the project data; run passes
        /// whatever values are current to the client.
        /// </summary>
        private string myIPAddress = "192.168.0.210";
        private int myPort = 5524;
        private string myAktRoomName = "";
        /// <summary>
        /// Name of the room last sent to the client, so reopening or refreshing the same room does
        /// not send the selection again.
        /// </summary>
        private string myLastRoom = "";
        /// <summary>
        /// Host canvas received in run; the icons, buttons and room list are created on it.
        /// </summary>
        private Canvas myDisplay = null;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public CQuadRevox()
        {
        }

        /// <summary>
        /// setzt oder holt die ID
        /// </summary>
        public int _id
        {
            get
            {
                return myId;
            }
            set
            {
                myId = value;
            }
        }

        /// <summary>
        /// setzt oder holt den Titel
        /// </summary>
        public string _title
        {
            get
            {
                return myTitel;
            }
            set
            {
                myTitel = value;
            }
        }

        /// <summary>
        /// empfang von Broadcast-Nachrichten
        /// </summary>
        /// <param name="_msg"></param>
        public void onBroadcast(string _msg, string _value)
        {
            // Only REVOX broadcasts are handled. The value is expected as address|command, for
            // example <address>|VOLUME_UP, and it is acted on only when the address part equals
            // this instance's configured address.
            if (_msg == "REVOX")
            {
                // A value without a separator, a null value or a client not yet created by run all
                // throw here, and the empty catch swallows the exception, so the broadcast is just
                // ignored.
                try
                {
                    if (_value.Split('|')[0] == myIPAddress)
                    {
                        // Commands other than the two volume steps fall through the switch with no
                        // effect.
                        switch (_value.Split('|')[1])
                        {
                            case "VOLUME_UP":
                                myRevox.VolumeUp();
                                break;
                            case "VOLUME_DOWN":
                                myRevox.VolumeDown();
                                break;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Aktion abbrechen
        /// </summary>
        public void onAbortAction()
        {
        }

        /// <summary>
        /// wird gerufen, bevor das Programm beendet wird
        /// </summary>
        public void onHaltPlugin()
        {
            // Stops the client's timer before the image and canvas are detached.
            myRevox.EnableTimer(false);

            // The image is taken out of the clipping canvas before the canvas leaves the host
            // display. Nulling myRevoxImage also makes UpdateBitmap stop dispatching frames.
            if (myRevoxImage != null)
            {
                myCanvas.Children.Remove(myRevoxImage);
                myRevoxImage = null;
            }

            if (myCanvas != null)
            {
                myDisplay.Children.Remove(myCanvas);
                myCanvas = null;
            }
        }

        /// <summary>
        /// setzt den Editstatus
        /// </summary>
        /// <param name="_state"></param>
        public void onSetConfigState(bool _state)
        {
            // While the config state is on, the setup look replaces the timer or local look of the
            // multifunction key.
            myConfigState = _state;

            // Repaints only while the device view is visible; otherwise showRevox picks up
            // myConfigState the next time it runs.
            if (myVisible && myTimerOrSetupKey != null)
                repaintMultifunctionKey();

            // Overrides the active state that repaintMultifunctionKey set from myDisplayVisible
            // with the stored power state.
            if (myTimerOrSetupKey != null)
                myTimerOrSetupKey._active = myPowerOn;
        }

        /// <summary>
        /// lädt die Design-Daten
        /// </summary>
        /// <param name="_data"></param>
        public void onDesignData(byte[] _data)
        {
            // MoveToContent positions on the root element. Elements after it are matched by name
            // until the root's end tag, and unknown names are skipped. An empty root leaves every
            // data object null.
            XmlReader xmlData = XmlReader.Create(new MemoryStream(_data));
            xmlData.MoveToContent();

            if (!xmlData.IsEmptyElement)
            {
                string xmlName = xmlData.Name;
                while (xmlData.Read())
                {
                    // Stops at the closing tag of the root, so content after it is not read.
                    if (xmlData.NodeType == XmlNodeType.EndElement && xmlData.Name == xmlName)
                        break;

                    if (xmlData.NodeType == XmlNodeType.Element)
                    {
                        switch (xmlData.Name)
                        {
                            // Only the icon name is kept from this element; getRoomList uses it
                            // for the room entries.
                            case "icons":
                                myIconLogo = xmlData.GetAttribute("icon_logo");
                                break;
                            // Each remaining case parses the element into its data object. If the
                            // same element name appears twice, the later one replaces the earlier
                            // object.
                            case "bg_frame" :
                                ico_FrameData = new CIconVectorData(xmlData);
                                break;
                            case "btn_select_list" :
                                myBtnSelectListData = new CButtonData(xmlData);
                                break;
                            case "bg_display_on" :
                                ico_DisplayOnData = new CIconVectorData(xmlData);
                                break;
                            case "bg_display_on_inverse" :
                                ico_DisplayOnData_inverse = new CIconVectorData(xmlData);
                                break;
                            case "bg_display_off":
                                ico_DisplayOffData = new CIconVectorData(xmlData);
                                break;
                            case "bg_display_shadow":
                                ico_DisplayShadowData = new CIconVectorData(xmlData);
                                break;
                            case "bg_logo":
                                ico_LogoData = new CIconVectorData(xmlData);
                                break;
                            case "bg_logo_inverse":
                                ico_LogoData_inverse = new CIconVectorData(xmlData);
                                break;
                            case "bg_dots_up_left":
                                ico_DotsULData = new CIconVectorData(xmlData);
                                break;
                            case "bg_dots_up_left_inverse":
                                ico_DotsULData_inverse = new CIconVectorData(xmlData);
                                break;
                            case "bg_dots_up_right":
                                ico_DotsURData = new CIconVectorData(xmlData);
                                break;
                            case "bg_dots_up_right_inverse":
                                ico_DotsURData_inverse = new CIconVectorData(xmlData);
                                break;
                            case "bg_dots_down_left":
                                ico_DotsDLData = new CIconVectorData(xmlData);
                                break;
                            case "bg_dots_down_left_inverse":
                                ico_DotsDLData_inverse = new CIconVectorData(xmlData);
                                break;
                            case "bg_dots_down_right":
                                ico_DotsDRData = new CIconVectorData(xmlData);
                                break;
                            case "bg_dots_down_right_inverse":
                                ico_DotsDRData_inverse = new CIconVectorData(xmlData);
                                break;
                            case "btn_soft1":
                                mySoftKey1Data = new CButtonData(xmlData);
                                break;
                            case "btn_soft2":
                                mySoftKey2Data = new CButtonData(xmlData);
                                break;
                            case "btn_soft3":
                                mySoftKey3Data = new CButtonData(xmlData);
                                break;
                            case "btn_soft4":
                                mySoftKey4Data = new CButtonData(xmlData);
                                break;
                            case "btn_soft5":
                                mySoftKey5Data = new CButtonData(xmlData);
                                break;
                            case "btn_soft6":
                                mySoftKey6Data = new CButtonData(xmlData);
                                break;
                            case "btn_soft7":
                                mySoftKey7Data = new CButtonData(xmlData);
                                break;
                            case "btn_soft8":
                                mySoftKey8Data = new CButtonData(xmlData);
                                break;
                            case "btn_soft1_inverse":
                                mySoftKey1Data_inverse = new CButtonData(xmlData);
                                break;
                            case "btn_soft2_inverse":
                                mySoftKey2Data_inverse = new CButtonData(xmlData);
                                break;
                            case "btn_soft3_inverse":
                                mySoftKey3Data_inverse = new CButtonData(xmlData);
                                break;
                            case "btn_soft4_inverse":
                                mySoftKey4Data_inverse = new CButtonData(xmlData);
                                break;
                            case "btn_soft5_inverse":
                                mySoftKey5Data_inverse = new CButtonData(xmlData);
                                break;
                            case "btn_soft6_inverse":
                                mySoftKey6Data_inverse = new CButtonData(xmlData);
                                break;
                            case "btn_soft7_inverse":
                                mySoftKey7Data_inverse = new CButtonData(xmlData);
                                break;
                            case "btn_soft8_inverse":
                                mySoftKey8Data_inverse = new CButtonData(xmlData);
                                break;
                            case "btn_power":
                                myPowerKeyData = new CButtonData(xmlData);
                                break;
                            case "btn_power_off":
                                myPowerOffKeyData = new CButtonData(xmlData);
                                break;
                            case "btn_timer":
                                myTimerKeyData = new CButtonData(xmlData);
                                break;
                            case "btn_local":
                                myLocalKeyData = new CButtonData(xmlData);
                                break;
                            case "btn_setup":
                                mySetupKeyData = new CButtonData(xmlData);
                                break;
                            case "btn_vol_down":
                                myVolDownKeyData = new CButtonData(xmlData);
                                break;
                            case "btn_jog_up":
                                myJogUpKeyData = new CButtonData(xmlData);
                                break;
                            case "btn_jog_down":
                                myJogDownKeyData = new CButtonData(xmlData);
                                break;
                            case "btn_vol_up":
                                myVolUpKeyData = new CButtonData(xmlData);
                                break;
                            case "btn_source":
                                mySourceKeyData = new CButtonData(xmlData);
                                break;
                            case "btn_amp":
                                myAmpKeyData = new CButtonData(xmlData);
                                break;
                            case "btn_power_all":
                                mySystemPowerData = new CButtonData(xmlData);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// lädt die Projekt-Daten
        /// </summary>
        /// <param name="_data"></param>
        public void onProjectData(byte[] _data)
        {
            // Same walk as onDesignData, but only the settings and display elements are read.
            // Values read after run do not reach the client that run has already created.
            XmlReader xmlData = XmlReader.Create(new MemoryStream(_data));
            xmlData.MoveToContent();

            if (!xmlData.IsEmptyElement)
            {
                string xmlName = xmlData.Name;
                while (xmlData.Read())
                {
                    if (xmlData.NodeType == XmlNodeType.EndElement && xmlData.Name == xmlName)
                        break;

                    if (xmlData.NodeType == XmlNodeType.Element)
                    {
                        switch (xmlData.Name)
                        {
                            case "settings":
                                myIPAddress = xmlData.GetAttribute("ipaddress");
                                try
                                {
                                    // A missing or non-numeric port attribute makes int.Parse
                                    // throw, so the port falls back to 5524.
                                    myPort = int.Parse(xmlData.GetAttribute("port"));
                                }
                                catch
                                {
                                    myPort = 5524;
                                }
                                break;
                            case "display":
                                // A missing or unparsable attribute makes TryParse set myInverse
                                // to false.
                                bool.TryParse(xmlData.GetAttribute("inverse"), out myInverse);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// lädt die User Daten
        /// </summary>
        /// <param name="_data"></param>
        public void onUserDefData(byte[] _data)
        {
        }

        /// <summary>
        /// initialisierung des Plugins
        /// </summary>
        public void init(int _id, string _titel)
        {
            // Only stores identity; no UI and no client exist until run.
            myId = _id;
            myTitel = _titel;
        }

        /// <summary>
        /// startet das Control
        /// </summary>
        public void run(Canvas _display)
        {
            try
            {
                // -1 selects the room overview, so the first setAktRoom in show opens the room
                // list.
                myAktRoom = -1;

                myDisplay = _display;

                // Fixed position and size inside the host display. ClipToBounds keeps anything the
                // image draws within the 360 by 192 area.
                myCanvas = new Canvas();
                myCanvas.SetValue(Canvas.TopProperty, 81.0);
                myCanvas.SetValue(Canvas.LeftProperty, 73.0);
                myCanvas.SetValue(Canvas.WidthProperty, 360.0);
                myCanvas.SetValue(Canvas.HeightProperty, 192.0);
                myCanvas.ClipToBounds = true;

                myRevoxImage = new Image();                     // hier wird später das Revox Display angezeigt
                myRevoxImage.Visibility = Visibility.Hidden;
                myCanvas.Children.Add(myRevoxImage);

                // Revox starten
                myRevox = new RevoxClient(myIPAddress, myPort, new DelegateM230Image(UpdateBitmap));
                // All client callbacks are wired before OpenMLib. The handlers that touch the UI
                // marshal themselves through Dispatcher.Invoke.
                myRevox.dlgUpdateRoomList = UpdateRoomList;
                myRevox.dlgChangeRoomName = ChangeRoomName;
                myRevox.dlgChangeRoomType = ChangeRoomType;
                myRevox.dlgDisplayVisible = DisplayVisible;
                myRevox.dlgChangeJogMode = ChangeJogMode;
                myRevox.dlgLogInfo = LogInfo;
                myRevox.dlgLogError = LogError;
                myRevox.dlgReconnected = RefreshRevox;
                // The timer stays off here; show turns it on and onHaltPlugin turns it off.
                myRevox.EnableTimer(false);
                myRevox.OpenMLib();
                myRevox.SetScale(360, 240);

                // The inverse layout passes a different colour pair to the client, so the rendered
                // display matches the inverse icons.
                if (myInverse)
                {
                    myRevox.SetColor(0x000000, 0xc0c0c0);
                }
                else
                {
                    myRevox.SetColor(0xdbdbdb, 0x202020);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and run returns normally.
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// zeigt "Power On" Logo
        /// </summary>
        private void ShowPowerOn()
        {
            // Drawing is skipped while the room list is shown; showRevox reapplies the state
            // through UpdatePowerState when the view returns.
            if (!myVisible)
                return;

            try
            {
                // The off icon and the logo set never show together, so the off icon is removed
                // first.
                ClearPowerOff();

                // Each icon is created only if absent, so repeated on-reports do not stack
                // duplicates.
                if (myInverse)
                {
                    if (ico_Logo == null)
                        ico_Logo = CIconVector.create(ico_LogoData_inverse, myDisplay);
                    if (ico_DotsUL == null)
                        ico_DotsUL = CIconVector.create(ico_DotsULData_inverse, myDisplay);
                    if (ico_DotsUR == null)
                        ico_DotsUR = CIconVector.create(ico_DotsURData_inverse, myDisplay);
                    if (ico_DotsDL == null)
                        ico_DotsDL = CIconVector.create(ico_DotsDLData_inverse, myDisplay);
                    if (ico_DotsDR == null)
                        ico_DotsDR = CIconVector.create(ico_DotsDRData_inverse, myDisplay);
                }
                else
                {
                    if (ico_Logo == null)
                        ico_Logo = CIconVector.create(ico_LogoData, myDisplay);
                    if (ico_DotsUL == null)
                        ico_DotsUL = CIconVector.create(ico_DotsULData, myDisplay);
                    if (ico_DotsUR == null)
                        ico_DotsUR = CIconVector.create(ico_DotsURData, myDisplay);
                    if (ico_DotsDL == null)
                        ico_DotsDL = CIconVector.create(ico_DotsDLData, myDisplay);
                    if (ico_DotsDR == null)
                        ico_DotsDR = CIconVector.create(ico_DotsDRData, myDisplay);
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// zeigt "Power Off" Logo
        /// </summary>
        private void ShowPowerOff()
        {
            if (!myVisible)
                return;

            try
            {
                ClearPowerOn();

                // The null check keeps repeated off-reports from creating a second off icon.
                if (ico_DisplayOff == null && myVisible)
                {
                    ico_DisplayOff = CIconVector.create(ico_DisplayOffData, myDisplay);
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// löscht das "Power On" Logo
        /// </summary>
        private void ClearPowerOn()
        {
            // Clears each icon and nulls its field so the next ShowPowerOn creates it again; icons
            // that are not shown are left alone.
            if (ico_Logo != null)
            {
                ico_Logo.clear();
                ico_Logo = null;
            }

            if (ico_DotsUL != null)
            {
                ico_DotsUL.clear();
                ico_DotsUL = null;
            }

            if (ico_DotsUR != null)
            {
                ico_DotsUR.clear();
                ico_DotsUR = null;
            }

            if (ico_DotsDL != null)
            {
                ico_DotsDL.clear();
                ico_DotsDL = null;
            }

            if (ico_DotsDR != null)
            {
                ico_DotsDR.clear();
                ico_DotsDR = null;
            }
        }

        /// <summary>
        /// löscht das "Power Off" Logo
        /// </summary>
        private void ClearPowerOff()
        {
            if (ico_DisplayOff != null)
            {
                ico_DisplayOff.clear();
                ico_DisplayOff = null;
            }
        }

        /// <summary>
        /// holt die Room-Liste
        /// </summary>
        /// <returns></returns>
        private List<CListeDataItem> getRoomList()
        {
            CListeDataItem myDataItem = null;
            // Builds one entry per client room, in the client's order, so a clicked line index
            // equals the room index used by setAktRoom. If enumeration throws, the entries
            // collected so far are returned and the error is logged.
            List<CListeDataItem> myList = new List<CListeDataItem>();

            try
            {
                foreach (RevoxRoom myRoom in myRevox.RoomList)
                {
                    myDataItem = new CListeDataItem();
                    myDataItem.myText1 = "Revox Multiroom";
                    myDataItem.myText2 = myRoom.Name;
                    myDataItem.myIcon = myIconLogo;
                    myList.Add(myDataItem);
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
            
            return myList;
        }

        /// <summary>
        /// verarbeitet Klick in die Roomlist
        /// </summary>
        /// <param name="_topLine"></param>
        /// <param name="_clickLine"></param>
        public void onRoomListLineClick(int _topLine, int _clickLine)
        {
            // The codes -1 and -2 do not select a room.
            if (_clickLine == -1)
                return;

            if (_clickLine == -2)
                return;

            if (myRevox.RoomList.Count > _clickLine)
            {
                myAktRoom = _clickLine;
                setAktRoom();
            }
        }

        /// <summary>
        /// zeigt die Room-Liste an
        /// </summary>
        private void showRoomList()
        {
            // Leaving the device view first hides the image and removes every device button and
            // icon.
            clearRevox();

            // The system-power button is cleared and rebuilt on each call, so repeated calls from
            // UpdateRoomList do not leave a second button behind.
            if (mySystemPower != null)
                mySystemPower.clear();

            // The list widget is created once and afterwards only refilled.
            if (myRoomList == null)
            {
                myRoomList = new CQuadListe();
                myRoomList.show(myDisplay, false, null, false, true);
            }

            myRoomList.setDataList(getRoomList(), 0, onRoomListLineClick, null, false);
            mySystemPower = CButton.create(mySystemPowerData, myDisplay, onSystemPowerOff);
        }

        /// <summary>
        /// löscht die Roomlist
        /// </summary>
        private void clearRoomList()
        {
            // Both the list and the system-power button are removed and nulled, so showRoomList
            // creates them again.
            if (myRoomList != null)
            {
                myRoomList.clear(myDisplay);
                myRoomList = null;
            }

            if (mySystemPower != null)
            {
                mySystemPower.clear();
                mySystemPower = null;
            }
        }

        /// <summary>
        /// zeigt das Revox Display
        /// </summary>
        private void showRevox()
        {
            // The room list goes first. myVisible is set before any drawing so that the guarded
            // helpers called below actually draw.
            clearRoomList();
            myVisible = true;

            if (myInverse)
            {
                if (ico_DisplayOn == null)
                    ico_DisplayOn = CIconVector.create(ico_DisplayOnData_inverse, myDisplay);
            }
            else
            {
                if (ico_DisplayOn == null)
                    ico_DisplayOn = CIconVector.create(ico_DisplayOnData, myDisplay);
            }
                
            // The image canvas is added only once, even though showRevox runs again on every room
            // change.
            if (!myDisplay.Children.Contains(myCanvas))
                myDisplay.Children.Add(myCanvas);

            if (ico_Frame == null)
                ico_Frame = CIconVector.create(ico_FrameData, myDisplay);

            if (myInverse)
            {
                if (mySoftKey1 == null)
                    mySoftKey1 = CButton.create(mySoftKey1Data_inverse, myDisplay, onSoftKey1Click);
                if (mySoftKey2 == null)
                    mySoftKey2 = CButton.create(mySoftKey2Data_inverse, myDisplay, onSoftKey2Click);
                if (mySoftKey3 == null)
                    mySoftKey3 = CButton.create(mySoftKey3Data_inverse, myDisplay, onSoftKey3Click);
                if (mySoftKey4 == null)
                    mySoftKey4 = CButton.create(mySoftKey4Data_inverse, myDisplay, onSoftKey4Click);
                if (mySoftKey5 == null)
                    mySoftKey5 = CButton.create(mySoftKey5Data_inverse, myDisplay, onSoftKey5Click);
                if (mySoftKey6 == null)
                    mySoftKey6 = CButton.create(mySoftKey6Data_inverse, myDisplay, onSoftKey6Click);
                if (mySoftKey7 == null)
                    mySoftKey7 = CButton.create(mySoftKey7Data_inverse, myDisplay, onSoftKey7Click);
                if (mySoftKey8 == null)
                    mySoftKey8 = CButton.create(mySoftKey8Data_inverse, myDisplay, onSoftKey8Click);
            }
            else
            {
                if (mySoftKey1 == null)
                    mySoftKey1 = CButton.create(mySoftKey1Data, myDisplay, onSoftKey1Click);
                if (mySoftKey2 == null)
                    mySoftKey2 = CButton.create(mySoftKey2Data, myDisplay, onSoftKey2Click);
                if (mySoftKey3 == null)
                    mySoftKey3 = CButton.create(mySoftKey3Data, myDisplay, onSoftKey3Click);
                if (mySoftKey4 == null)
                    mySoftKey4 = CButton.create(mySoftKey4Data, myDisplay, onSoftKey4Click);
                if (mySoftKey5 == null)
                    mySoftKey5 = CButton.create(mySoftKey5Data, myDisplay, onSoftKey5Click);
                if (mySoftKey6 == null)
                    mySoftKey6 = CButton.create(mySoftKey6Data, myDisplay, onSoftKey6Click);
                if (mySoftKey7 == null)
                    mySoftKey7 = CButton.create(mySoftKey7Data, myDisplay, onSoftKey7Click);
                if (mySoftKey8 == null)
                    mySoftKey8 = CButton.create(mySoftKey8Data, myDisplay, onSoftKey8Click);
            }

            if (ico_DisplayShadow == null)
                ico_DisplayShadow = CIconVector.create(ico_DisplayShadowData, myDisplay);

            // The power key starts with the on look; UpdatePowerState at the end rebuilds it with
            // the look for the real state.
            if (myPowerKey == null)
                myPowerKey = CButton.create(myPowerKeyData, myDisplay, onPowerKeyClick);

            // Always rebuilt, so it matches the current myConfigState and myAktRoomType.
            repaintMultifunctionKey();

            // myJog may have changed while the view was hidden; its stored value decides the look
            // of the volume keys.
            if (myJog)
            {
                if (myVolUpKey == null)
                    myVolUpKey = CButton.create(myJogUpKeyData, myDisplay, onVolUpKeyClick);
                if (myVolDownKey == null)
                    myVolDownKey = CButton.create(myJogDownKeyData, myDisplay, onVolDownKeyClick);
            }
            else
            {
                if (myVolUpKey == null)
                    myVolUpKey = CButton.create(myVolUpKeyData, myDisplay, onVolUpKeyClick);
                if (myVolDownKey == null)
                    myVolDownKey = CButton.create(myVolDownKeyData, myDisplay, onVolDownKeyClick);
            }

            if (mySourceKey == null)
                mySourceKey = CButton.create(mySourceKeyData, myDisplay, onSourceKeyClick);
            if (myAmpKey == null)
                myAmpKey = CButton.create(myAmpKeyData, myDisplay, onAmpKeyClick);

            // Queries the client's power state and applies it to the power key, the key activity
            // and the power-on or power-off icons.
            UpdatePowerState();
        }

        /// <summary>
        /// löscht das Revoxdisplay
        /// </summary>
        private void clearRevox()
        {
            // myVisible is cleared first, so callbacks handled after this point skip drawing.
            myVisible = false;
            // The image stays in the canvas and is only hidden, so UpdateBitmap can keep replacing
            // its source.
            myRevoxImage.Visibility = Visibility.Hidden;

            if (myDisplay.Children.Contains(myCanvas))
                myDisplay.Children.Remove(myCanvas);

            if (ico_Frame != null)
            {
                ico_Frame.clear();
                ico_Frame = null;
            }

            if (ico_DisplayOn != null)
            {
                ico_DisplayOn.clear();
                ico_DisplayOn = null;
            }

            if (ico_DisplayShadow != null)
            {
                ico_DisplayShadow.clear();
                ico_DisplayShadow = null;
            }

            // Removes whichever is present, the logo set or the off icon.
            ClearPowerOn();
            ClearPowerOff();

            if (mySoftKey1 != null)
            {
                mySoftKey1.clear();
                mySoftKey1 = null;
            }

            if (mySoftKey2 != null)
            {
                mySoftKey2.clear();
                mySoftKey2 = null;
            }

            if (mySoftKey3 != null)
            {
                mySoftKey3.clear();
                mySoftKey3 = null;
            }

            if (mySoftKey4 != null)
            {
                mySoftKey4.clear();
                mySoftKey4 = null;
            }

            if (mySoftKey5 != null)
            {
                mySoftKey5.clear();
                mySoftKey5 = null;
            }

            if (mySoftKey6 != null)
            {
                mySoftKey6.clear();
                mySoftKey6 = null;
            }

            if (mySoftKey7 != null)
            {
                mySoftKey7.clear();
                mySoftKey7 = null;
            }

            if (mySoftKey8 != null)
            {
                mySoftKey8.clear();
                mySoftKey8 = null;
            }

            if (myPowerKey != null)
            {
                myPowerKey.clear();
                myPowerKey = null;
            }

            if (myTimerOrSetupKey != null)
            {
                myTimerOrSetupKey.clear();
                myTimerOrSetupKey = null;
            }

            if (myVolDownKey != null)
            {
                myVolDownKey.clear();
                myVolDownKey = null;
            }

            if (myVolUpKey != null)
            {
                myVolUpKey.clear();
                myVolUpKey = null;
            }

            if (mySourceKey != null)
            {
                mySourceKey.clear();
                mySourceKey = null;
            }

            if (myAmpKey != null)
            {
                myAmpKey.clear();
                myAmpKey = null;
            }
        }

        /// <summary>
        /// zeichnet den MultifunctionKey nach Bedarf neu
        /// </summary>
        private void repaintMultifunctionKey()
        {
            // The previous key is always cleared; a new one is created only while the view is
            // visible.
            if (myTimerOrSetupKey != null)
                myTimerOrSetupKey.clear();

            if (myVisible)
            {
                // The config state wins and shows the setup key. Otherwise room type 1 shows the
                // local key, and any other type shows the timer key.
                if (myConfigState)
                {
                    myTimerOrSetupKey = CButton.create(mySetupKeyData, myDisplay, onSetupKeyClick);
                }
                else
                {
                    if (myAktRoomType == 1)
                        myTimerOrSetupKey = CButton.create(myLocalKeyData, myDisplay, onLocalKeyClick);
                    else
                        myTimerOrSetupKey = CButton.create(myTimerKeyData, myDisplay, onTimerKeyClick);
                }

                // The key is usable only while the client reports its display as on.
                myTimerOrSetupKey._active = myDisplayVisible;
            }
        }

        /// <summary>
        /// zeigt das Control an
        /// </summary>
        /// <param name="_pos"></param>
        public void show(int _pos)
        {
            try
            {
                // The connection is opened on each show and closed again in clear.
                myRevox.Connect();
                myRevox.EnableTimer(true);

                // The selector's arrows step through rooms via onPrevRoom and onNextRoom.
                myRoomSelect = new CQuadSubControl();
                myRoomSelect.run(onPrevRoom, onNextRoom);
                myDisplay.Children.Add(myRoomSelect);
                myBtnSelectList = CButton.create(myBtnSelectListData, myDisplay, onSelectListClick);
                
                // myAktRoom is -1 after run, so the first show opens the overview. clear does not
                // reset the index, so later shows return to the room viewed before.
                setAktRoom();

                Point myPoint = myDisplay.PointFromScreen(new Point(0.0, 0.0));

                myRevox.EnableTimer(true);
                myRevox.RefreshDisplay();
            }
            catch (Exception ex)
            {
                // Any failure tears down whatever was built so far.
                CLog.logError(ex.ToString());
                clear();
            }
        }

        /// <summary>
        /// löscht das Plugin
        /// </summary>
        public void clear()
        {
            try
            {
                // Turns off the client's repeat timer before the views are removed.
                myRevox.EnableRepeatTimer(false);

                clearRevox();
                clearRoomList();

                if (myRoomSelect != null)
                {
                    myDisplay.Children.Remove(myRoomSelect);
                    myRoomSelect = null;
                }

                if (myBtnSelectList != null)
                {
                    myBtnSelectList.clear();
                    myBtnSelectList = null;
                }

                // Disconnects last, after the UI built from the connection's data is gone.
                myRevox.Disconnect();
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// behandelt die Softkeys
        /// </summary>
        public void onSoftKey1Click()
        {
            // Soft keys 1 to 8 map to client indices 0 to 7.
            myRevox.Softkey(0);
        }

        public void onSoftKey2Click()
        {
            myRevox.Softkey(1);
        }

        public void onSoftKey3Click()
        {
            myRevox.Softkey(2);
        }

        public void onSoftKey4Click()
        {
            myRevox.Softkey(3);
        }

        public void onSoftKey5Click()
        {
            myRevox.Softkey(4);
        }

        public void onSoftKey6Click()
        {
            myRevox.Softkey(5);
        }

        public void onSoftKey7Click()
        {
            myRevox.Softkey(6);
        }

        public void onSoftKey8Click()
        {
            myRevox.Softkey(7);
        }

        /// <summary>
        /// verarbeitet Klick auf PowerButton
        /// </summary>
        public void onPowerKeyClick()
        {
            myRevox.TogglePower();
        }

        /// <summary>
        /// verarbeitet Klick auf Timer-Button
        /// </summary>
        public void onTimerKeyClick()
        {
            myRevox.KeyTimer();
        }

        /// <summary>
        /// verarbeitet Klick auf Local-Button
        /// </summary>
        public void onLocalKeyClick()
        {
            myRevox.KeyLocal();
        }

        /// <summary>
        /// verarbeitet Klick auf Setup-Button
        /// </summary>
        public void onSetupKeyClick()
        {
            myRevox.KeySetup();
        }

        /// <summary>
        /// verarbeitet Klick auf Volume-Down
        /// </summary>
        public void onVolDownKeyClick()
        {
            myRevox.VolumeDown();
        }

        /// <summary>
        /// Verarbeitet Klick auf Volume-Up
        /// </summary>
        public void onVolUpKeyClick()
        {
            myRevox.VolumeUp();
        }

        /// <summary>
        /// Verarbeitet Klick auf Source-Button
        /// </summary>
        public void onSourceKeyClick()
        {
            myRevox.KeySource();
        }

        /// <summary>
        /// Verarbeitet Klick auf Amp-Button
        /// </summary>
        public void onAmpKeyClick()
        {
            myRevox.KeyAmp();
        }

        /// <summary>
        /// Verarbeitet Klick auf System-Off
        /// </summary>
        public void onSystemPowerOff()
        {
            myRevox.SystemPowerOff();
        }

        /// <summary>
        /// aktualisiert Anzeige
        /// </summary>
        /// <param name="_visible"></param>
        private void callDisplayVisible(bool _visible)
        {
            // Runs on the UI thread. Nothing changes while the room list is shown; showRevox
            // reapplies the state through UpdatePowerState.
            if (myVisible)
            {
                if (_visible)
                {
                    // When on, the logo set is drawn before the display icon and the image become
                    // visible. When off, both are hidden before the off icon is drawn.
                    ShowPowerOn();
                    ico_DisplayOn.Visibility = Visibility.Visible;
                    myRevoxImage.Visibility = Visibility.Visible;
                }
                else
                {
                    myRevoxImage.Visibility = Visibility.Hidden;
                    ico_DisplayOn.Visibility = Visibility.Hidden;
                    ShowPowerOff();
                }
            }
        }

        /// <summary>
        /// aktualisiert Power-Button
        /// </summary>
        private void callPowerState(bool _on)
        {
            // Stored regardless of visibility, so onSetConfigState can apply it later.
            myPowerOn = _on;

            if (myVisible)
            {
                // The power key is rebuilt rather than restyled: myPowerKeyData when on,
                // myPowerOffKeyData when off, and both call onPowerKeyClick.
                if (myPowerKey != null)
                    myPowerKey.clear();

                if (_on)
                {
                    myPowerKey = CButton.create(myPowerKeyData, myDisplay, onPowerKeyClick);
                }
                else
                {
                    myPowerKey = CButton.create(myPowerOffKeyData, myDisplay, onPowerKeyClick);
                }

                // The multifunction, volume, source and amp keys follow the power state. The soft
                // keys and the power key itself are not changed here.
                if (myTimerOrSetupKey != null)
                    myTimerOrSetupKey._active = _on;
                if (myVolDownKey != null)
                    myVolDownKey._active = _on;
                if (myVolUpKey != null)
                    myVolUpKey._active = _on;
                if (mySourceKey != null)
                    mySourceKey._active = _on;
                if (myAmpKey != null)
                    myAmpKey._active = _on;
            }
        }

        /// <summary>
        /// Ändert den Jogmode
        /// </summary>
        private void callChangeJog(bool _jog)
        {
            // Stored first, so a later showRevox uses the right look even if the view is hidden
            // now.
            myJog = _jog;

            if (myVisible)
            {
                if (myVolDownKey != null)
                    myVolDownKey.clear();
                if (myVolUpKey != null)
                    myVolUpKey.clear();

                // Only the look changes; both variants still step the volume through the same
                // click handlers.
                if (_jog)
                {
                    myVolUpKey = CButton.create(myJogUpKeyData, myDisplay, onVolUpKeyClick);
                    myVolDownKey = CButton.create(myJogDownKeyData, myDisplay, onVolDownKeyClick);
                }
                else
                {
                    myVolUpKey = CButton.create(myVolUpKeyData, myDisplay, onVolUpKeyClick);
                    myVolDownKey = CButton.create(myVolDownKeyData, myDisplay, onVolDownKeyClick);
                }

                // Activity follows myDisplayVisible here, not the power state that callPowerState
                // uses.
                myVolUpKey._active = myDisplayVisible;
                myVolDownKey._active = myDisplayVisible;
            }
        }

        /// <summary>
        /// setzt DisplayVisible
        /// </summary>
        /// <param name="_visible"></param>
        private void DisplayVisible(bool _visible)
        {
            // Called by the client. The flag is written before marshalling so the repaint helpers
            // see it. Both Invoke calls run synchronously and in order on the UI thread: first the
            // display icons, then the power state, with the same value. A display-off report
            // therefore also shows the power-off key.
            myDisplayVisible = _visible;

            CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, new dlgDisplayVisible(callDisplayVisible), _visible);
            CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, new dlgDisplayVisible(callPowerState), _visible);
        }

        /// <summary>
        /// ändert den jog-Status
        /// </summary>
        private void ChangeJogMode(bool _jog)
        {
            // Marshals the jog change to the UI thread and waits until it has been applied.
            CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, new dlgDisplayChangeJog(callChangeJog), _jog);
        }

        /// <summary>
        /// setzt Activestate
        /// </summary>
        private void UpdatePowerState()
        {
            // Called from showRevox on the UI thread, so no dispatcher is needed. The client's
            // power state feeds both the power key and the display icons.
            bool myPowerState = myRevox.GetPowerState();

            callPowerState(myPowerState);
            callDisplayVisible(myPowerState);
        }

        /// <summary>
        /// aktualisiert das Revox Display
        /// </summary>
        private void callRefreshRevox()
        {
            // Runs after the client reconnects: redraws the display, reloads the rooms and
            // reapplies the current index. myLastRoom is unchanged, so the room is not selected
            // again if its name is still the same. If the list shrank below the index, the
            // overview opens.
            myRevox.RefreshDisplay();
            myRevox.RefreshRoomList();
            setAktRoom();
        }

        /// <summary>
        /// aktualisiert Revox Display
        /// </summary>
        private void RefreshRevox()
        {
            // Client callback; marshals the refresh to the UI thread and waits for it.
            CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, new dlgRefreshRevox(callRefreshRevox));
        }

        /// <summary>
        /// callback fuer Prev-Room
        /// </summary>
        private void onPrevRoom()
        {
            try
            {
                // From index 0 this steps to -1, the overview; at -1 nothing happens. From the
                // overview at index Count, it steps back to the last room.
                if (myAktRoom >= 0)
                {
                    myAktRoom--;
                    setAktRoom();
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }
        
        /// <summary>
        /// callback fuer Next-Room
        /// </summary>
        private void onNextRoom()
        {
            try
            {
                // With 3 rooms, index 2 steps to 3, which setAktRoom shows as the overview; at 3
                // nothing more happens.
                if (myAktRoom < myRevox.RoomList.Count)
                {
                    myAktRoom++;
                    setAktRoom();
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// Callback fuer SelectRoomList
        /// </summary>
        private void onSelectListClick()
        {
            // -1 opens the overview from any room.
            myAktRoom = -1;
            setAktRoom();
        }

        /// <summary>
        /// setzt AktuelleRoom
        /// </summary>
        private void setAktRoom()
        {
            try
            {
                // Both ends of the range mean the overview, which is how the arrows reach the list
                // from either side.
                if (myAktRoom == -1 || myAktRoom >= myRevox.RoomList.Count)
                {
                    myRoomSelect._text = CTranslate.translate("#room_overview");
                    showRoomList();
                }
                else
                {
                    // The view is shown before the room is selected. SelectRoom is sent only when
                    // the name differs from the one sent last.
                    showRevox();
                    string myRoomName = myRevox.RoomList[myAktRoom].Name;
                    myRoomSelect._text = myRoomName;

                    if (myLastRoom != myRoomName)
                    {
                        SelectRoom(myRoomName);
                        myLastRoom = myRoomName;
                    }
                }

                // For 3 rooms: at -1 only right is enabled, at 0 to 2 both are, and at 3 only left
                // is.
                myRoomSelect._leftActive = myAktRoom > -1;
                myRoomSelect._rightActive = myAktRoom < myRevox.RoomList.Count;
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// Delegate types for passing handlers to Dispatcher.Invoke; dlgDisplayVisible also carries
        /// callPowerState, since the signatures match.
        /// </summary>
        private delegate void dlgDisplayChangeJog(bool _jog);

        private delegate void dlgDisplayVisible(bool _visible);

        private delegate void dlgRefreshRevox();

        private delegate void dlgUpdate();

        /// <summary>
        /// Carries a GDI+ bitmap frame to updateRevoxDisplay on the image's dispatcher.
        /// </summary>
        public delegate void dlgUpdateRevoxDisplay(System.Drawing.Bitmap _bmp);

        /// <summary>
        /// Client callback after the room list changes. Rerunning setAktRoom refreshes either the
        /// overview entries or the device view, and the arrow states.
        /// </summary>
        private void UpdateRoomList()
        {
            CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, new dlgUpdate(setAktRoom));
        }

        private void ChangeRoomName(string _name)
        {
            myAktRoomName = _name;
        }

        private void setMultifunctionKey()
        {
            repaintMultifunctionKey();
        }

        /// <summary>
        /// Room type 1 switches the multifunction key to the local look. The value is stored before
        /// the repaint is marshalled, so the repaint reads the new type.
        /// </summary>
        private void ChangeRoomType(int _type)
        {
            myAktRoomType = _type;
            CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, new dlgUpdate(setMultifunctionKey));
        }

        /// <summary>
        /// Passes the room name to the client; setAktRoom calls this only when the name changes.
        /// </summary>
        private void SelectRoom(string _name)
        {
            myRevox.SelectRoom(_name);
        }

        /// <summary>
        /// Routes the client's log messages to the framework log.
        /// </summary>
        private void LogInfo(string _msg)
        {
            CLog.logInfo(_msg);
        }

        private void LogError(string _msg)
        {
            CLog.logError(_msg);
        }

        /// <summary>
        /// Frees the GDI bitmap handle that GetHbitmap produced; the return value is marshalled as
        /// a Win32 BOOL.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Bool)]
        [DllImport("gdi32.dll")]
        internal static extern bool DeleteObject(IntPtr hgdiobj);

        /// <summary>
        /// Wandelt einen Bitmap in eine BitmapSource
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static BitmapSource ConvertDrawingBitmapToBitmapSource(System.Drawing.Bitmap source)
        {
            // GetHbitmap creates a new GDI bitmap on each call. CreateBitmapSourceFromHBitmap
            // copies it into a WPF bitmap covering the whole image, since Int32Rect.Empty means no
            // crop. Both the source bitmap and the handle are then released, so a stream of frames
            // does not pile up GDI objects. The caller's bitmap is disposed here and must not be
            // used afterwards.
            IntPtr bit_map = source.GetHbitmap();
            BitmapSource bitmap_source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(bit_map,
                IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            // Remember to free the object.
            source.Dispose();
            DeleteObject(bit_map);

            return bitmap_source;
        }

        /// <summary>
        /// Callback fuer aktuelles Revox-Display
        /// </summary>
        /// <param name="_bmp"></param>
        private void UpdateBitmap(System.Drawing.Bitmap _bmp)
        {
            // Called by the client for each frame. Invoke blocks the calling thread until the
            // image is updated. Frames are dropped once onHaltPlugin has nulled the image.
            if (myRevoxImage != null)
                myRevoxImage.Dispatcher.Invoke(DispatcherPriority.Normal, new dlgUpdateRevoxDisplay(updateRevoxDisplay), _bmp);
        }

        /// <summary>
        /// setzt das Revox Bitmap
        /// </summary>
        private void updateRevoxDisplay(System.Drawing.Bitmap _bmp)
        {
            try
            {
                // A null frame is ignored; conversion errors are logged, and the previous image
                // stays on screen.
                if (myRevoxImage != null && _bmp != null)
                {
                    myRevoxImage.Source = ConvertDrawingBitmapToBitmapSource(_bmp);
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }
    }
}
