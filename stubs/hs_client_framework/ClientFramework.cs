// STAND-IN for the panel client's framework, the host program that loads the panel tile. It is not
// that framework: it holds only what CQuadRevox.cs uses, as plain WPF elements on the panel's Canvas,
// so the tile compiles here and runs in the example on Windows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;

namespace hs_client_framework
{
    /// <summary>
    /// What the panel client calls on a tile.
    /// </summary>
    public interface IQuadContent
    {
        int _id { get; set; }
        string _title { get; set; }
        void init(int _id, string _titel);
        void onDesignData(byte[] _data);
        void onProjectData(byte[] _data);
        void onUserDefData(byte[] _data);
        void run(Canvas _display);
        void show(int _pos);
        void clear();
        void onBroadcast(string _msg, string _value);
        void onAbortAction();
        void onHaltPlugin();
        void onSetConfigState(bool _state);
    }

    /// <summary>
    /// The panel client's environment; mainCanvas is the panel display.
    /// </summary>
    public class CQuadEnvironment
    {
        public static CQuadEnvironment _item;
        public Canvas mainCanvas;
    }

    public static class CLog
    {
        public static void logInfo(string _msg)
        {
            Console.WriteLine("INFO " + _msg);
        }

        public static void logError(string _msg)
        {
            Console.WriteLine("ERROR " + _msg);
        }
    }

    public static class CTranslate
    {
        /// <summary>
        /// Text for a key such as "#room_overview"; this stand-in has no language tables and
        /// shows the key without its '#'.
        /// </summary>
        public static string translate(string _key)
        {
            return _key.TrimStart('#');
        }
    }

    /// <summary>
    /// Place and colour of an element on the panel, read from the attributes x, y, width, height
    /// and fill of the design XML element it is built on.
    /// </summary>
    public class CPlaceData
    {
        public double x, y, width, height;
        public Brush fill;

        public CPlaceData(XmlReader _xml)
        {
            x = number(_xml, "x");
            y = number(_xml, "y");
            width = number(_xml, "width");
            height = number(_xml, "height");
            fill = (Brush)new BrushConverter().ConvertFromInvariantString(_xml.GetAttribute("fill") ?? "Gray");
        }

        private static double number(XmlReader _xml, string _name)
        {
            return double.Parse(_xml.GetAttribute(_name) ?? "0", CultureInfo.InvariantCulture);
        }

        public void place(FrameworkElement _element)
        {
            Canvas.SetLeft(_element, x);
            Canvas.SetTop(_element, y);
            _element.Width = width;
            _element.Height = height;
        }
    }

    /// <summary>
    /// Artwork of an icon: its place, and as shape the path markup of the attribute "data"
    /// (a filled rectangle without it).
    /// </summary>
    public class CIconVectorData : CPlaceData
    {
        public string data;

        public CIconVectorData(XmlReader _xml) : base(_xml)
        {
            data = _xml.GetAttribute("data");
        }
    }

    public class CIconVector : Border
    {
        public static CIconVector create(CIconVectorData _data, Canvas _canvas)
        {
            CIconVector icon = new CIconVector();
            if (_data != null)
            {
                _data.place(icon);
                if (_data.data == null)
                    icon.Background = _data.fill;
                else
                    icon.Child = new Path { Data = Geometry.Parse(_data.data), Fill = _data.fill, Stretch = Stretch.Fill };
            }
            _canvas.Children.Add(icon);
            return icon;
        }

        public void clear()
        {
            ((Panel)Parent)?.Children.Remove(this);
        }
    }

    /// <summary>
    /// Artwork of a key: its place, colour and the caption of the attribute "text".
    /// </summary>
    public class CButtonData : CPlaceData
    {
        public string text;

        public CButtonData(XmlReader _xml) : base(_xml)
        {
            text = _xml.GetAttribute("text");
        }
    }

    public class CButton : Button
    {
        public static CButton create(CButtonData _data, Canvas _canvas, Action _click)
        {
            CButton button = new CButton();
            if (_data != null)
            {
                _data.place(button);
                button.Background = _data.fill;
                button.Content = _data.text;
            }
            button.Click += (s, e) => _click();
            _canvas.Children.Add(button);
            return button;
        }

        public bool _active
        {
            get { return IsEnabled; }
            set { IsEnabled = value; }
        }

        public void clear()
        {
            ((Panel)Parent)?.Children.Remove(this);
        }
    }

    /// <summary>
    /// Selector with a previous and a next arrow around a text.
    /// </summary>
    public class CQuadSubControl : StackPanel
    {
        private Button myLeft = new Button { Content = "<", Width = 40 };
        private Button myRight = new Button { Content = ">", Width = 40 };
        private TextBlock myText = new TextBlock { Width = 280, TextAlignment = TextAlignment.Center, Foreground = Brushes.White };

        public void run(Action _prev, Action _next)
        {
            Orientation = Orientation.Horizontal;
            Canvas.SetLeft(this, 73.0);
            Canvas.SetTop(this, 30.0);
            myLeft.Click += (s, e) => _prev();
            myRight.Click += (s, e) => _next();
            Children.Add(myLeft);
            Children.Add(myText);
            Children.Add(myRight);
        }

        public string _text
        {
            get { return myText.Text; }
            set { myText.Text = value; }
        }

        public bool _leftActive
        {
            get { return myLeft.IsEnabled; }
            set { myLeft.IsEnabled = value; }
        }

        public bool _rightActive
        {
            get { return myRight.IsEnabled; }
            set { myRight.IsEnabled = value; }
        }
    }

    /// <summary>
    /// A line of a CQuadListe: two texts and an icon name.
    /// </summary>
    public class CListeDataItem
    {
        public string myText1;
        public string myText2;
        public string myIcon;
    }

    /// <summary>
    /// List of lines on the panel; a click on a line calls back (top line, clicked line).
    /// </summary>
    public class CQuadListe
    {
        private ListBox myList = new ListBox { Width = 360.0, Height = 192.0 };
        private Action<int, int> myClick;

        /// <summary>
        /// Puts the list on the display. The four options belong to the panel client's own list
        /// and are not used by this stand-in.
        /// </summary>
        public void show(Canvas _display, bool _option1, object _option2, bool _option3, bool _option4)
        {
            Canvas.SetLeft(myList, 73.0);
            Canvas.SetTop(myList, 81.0);
            myList.SelectionChanged += (s, e) =>
            {
                if (myList.SelectedIndex >= 0 && myClick != null)
                    myClick(0, myList.SelectedIndex);
                myList.SelectedIndex = -1;
            };
            _display.Children.Add(myList);
        }

        public void setDataList(List<CListeDataItem> _items, int _topLine, Action<int, int> _click, Action<int, int> _longClick, bool _option)
        {
            myClick = _click;
            myList.Items.Clear();
            foreach (CListeDataItem item in _items)
                myList.Items.Add(item.myText1 + "\n" + item.myText2);
        }

        public void clear(Canvas _display)
        {
            _display.Children.Remove(myList);
        }
    }
}
