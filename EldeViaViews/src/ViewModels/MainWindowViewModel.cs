/*
 * The lock-screen window's current pen: type (1 pen, 2 brush), size, colour and pressure flags,
 * applied to the drawing attributes of its ink canvas, and the shared settings (Config).
 */
using System.Windows.Ink;
using System.Windows.Media;
using KTCore.MVVM;
using KTPenEngine;
using KTPenEngine.Configs;

namespace EldeVia.ViewModels
{
    public class MainWindowViewModel : PropertyChangedBase
    {
        public MainWindowViewModel(KTInkCanvas inkCanvas)
        {
            InkCanvas = inkCanvas;
            Config = Config.Load();
            // Starts as the palette shows it: the pen, size 2, black.
            PenType = 1;
            InkIgnorePress = true;
            IgnorePressure = true;
            PenSize = 2;
            PenColor = new SolidColorBrush(Config.PenColors[0]);
        }

        public KTInkCanvas InkCanvas { get; private set; }

        public Config Config { get; private set; }

        /// <summary>
        /// The ink canvas's own drawing attributes, so changes apply to the next stroke.
        /// </summary>
        public DrawingAttributes InkDrawingAttributes
        {
            get { return InkCanvas.DefaultDrawingAttributes; }
        }

        private int _penType;
        /// <summary>
        /// 1 书写笔, 2 毛笔
        /// </summary>
        public int PenType
        {
            get { return _penType; }
            set
            {
                _penType = value;
                NotifyPropertyChanged("PenType");
            }
        }

        private bool _inkIgnorePress;
        public bool InkIgnorePress
        {
            get { return _inkIgnorePress; }
            set
            {
                _inkIgnorePress = value;
                InkDrawingAttributes.IgnorePressure = value;
                NotifyPropertyChanged("InkIgnorePress");
            }
        }

        private bool _ignorePressure;
        /// <summary>
        /// Set together with InkIgnorePress, as the notes program keeps it.
        /// </summary>
        public bool IgnorePressure
        {
            get { return _ignorePressure; }
            set
            {
                _ignorePressure = value;
                NotifyPropertyChanged("IgnorePressure");
            }
        }

        private int _penSize;
        public int PenSize
        {
            get { return _penSize; }
            set
            {
                _penSize = value;
                InkDrawingAttributes.Width = value;
                InkDrawingAttributes.Height = value;
                NotifyPropertyChanged("PenSize");
            }
        }

        private Brush _penColor;
        public Brush PenColor
        {
            get { return _penColor; }
            set
            {
                _penColor = value;
                var solid = value as SolidColorBrush;
                if (solid != null)
                {
                    InkDrawingAttributes.Color = solid.Color;
                }
                NotifyPropertyChanged("PenColor");
            }
        }

        private int _penColorIndex;
        /// <summary>
        /// Index of the pen colour in Config.PenColors.
        /// </summary>
        public int PenColorIndex
        {
            get { return _penColorIndex; }
            set
            {
                _penColorIndex = value;
                NotifyPropertyChanged("PenColorIndex");
            }
        }
    }
}
