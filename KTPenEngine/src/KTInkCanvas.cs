/*
 * InkCanvas subclass that keeps an IsInkChanged flag, set when strokes arrive through AddStrokes
 * or are collected or erased, and that loads and saves its strokes as serialized ink. Touch
 * contacts are kept from inking by switching EditingMode to None, and mouse presses are swallowed
 * in the preview phase. A static StylusDownState is shared by every instance. Each instance gets a
 * Created string built from the current time plus a shared counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using System.Windows.Automation.Text;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using System.Windows.Input.StylusPlugIns;

namespace KTPenEngine
{
    public class KTInkCanvas : InkCanvas
    {
        static bool _registered;
        static int _index;
        object _editingCoordinator2;
        System.Reflection.MethodInfo GetActiveBehaviorCursor;
        System.Reflection.PropertyInfo UserIsEditing;

        public System.Windows.Controls.Button btn;
        public KTInkCanvas()
        {
            Created = GetDownTimeNow();
            // The inverted stylus end (eraser tip) erases by point rather than by whole stroke.
            EditingModeInverted = InkCanvasEditingMode.EraseByPoint;
        }

        static KTInkCanvas()
        {
          
        }

        /// <summary>
        /// KTTmpInkCanvas calls this to hand over finished strokes. Strokes added in code do not
        /// raise StrokeCollected, so the flag is set here.
        /// </summary>
        public void AddStrokes(StrokeCollection sks)
        {
            Strokes.Add(sks);
            IsInkChanged = true;
        }

        private void KTInkCanvas_QueryCursor(object sender, QueryCursorEventArgs e)
        {
            if (!e.Handled)
            {
                if ((bool)UserIsEditing.GetValue(_editingCoordinator2))
                {
                    e.Cursor = null;
                    return;
                }
                System.Windows.Input.Cursor behaviorCursor = GetActiveBehaviorCursor.Invoke(_editingCoordinator2, new object[] { }) as System.Windows.Input.Cursor;
                if (behaviorCursor != null)
                {
                    e.Cursor = behaviorCursor;
                }
            }
        }

        void Register()
        {
            if (!_registered)
            {
                InputManager.Current.PostProcessInput +=
                    Current_PostProcessInput;

                _registered = true;
            }
        }

        private void Current_PostProcessInput(object sender,
            ProcessInputEventArgs e)
        {
            if (e.StagingItem.Input.Source != null && e.StagingItem.Input.Source.GetType().FullName == "MS.Internal.Controls.InkCanvasSelectionAdorner" &&
                e.StagingItem.Input.RoutedEvent == Stylus.PreviewStylusDownEvent)
            {
                var m = e.StagingItem.Input.Device as StylusDevice;

                if (m != null)
                {
                    TabletDeviceType ty = m.TabletDevice.Type;
                }
            }
        }

        static int _stylusDownState = 0;
        /// <summary>
        /// Shared by all canvases: 0 before any pen contact, 1 after a preview stylus down, and 2
        /// after an up.
        /// </summary>
        public static int StylusDownState
        {
            get
            {
                return _stylusDownState;
            }
            set
            {
                _stylusDownState = value;
            }
        }

        protected override void OnPreviewStylusDown(StylusDownEventArgs e)
        {
            // InkPresenter stays focusable only for one stylus contact. OnPreviewStylusUp turns
            // focusability off again after base runs.
            this.InkPresenter.Focusable = true;

            var m = e.Device as StylusDevice;

            // Finger contacts set EditingMode to None before base, so InkCanvas does not ink them.
            // Nothing here restores the earlier mode.
            if(m != null && m.TabletDevice.Type == TabletDeviceType.Touch)
            {
                this.EditingMode = InkCanvasEditingMode.None;
            }

            StylusDownState = 1;
            base.OnPreviewStylusDown(e);
        }

        protected override void OnPreviewStylusMove(StylusEventArgs e)
        {
            
            base.OnPreviewStylusMove(e);
        }

        protected override void OnPreviewStylusUp(StylusEventArgs e)
        {
            StylusDownState = 2;

            base.OnPreviewStylusUp(e);
            this.InkPresenter.Focusable = false;
        }

        public void LoadStrokes(string path)
        {
            List<Stroke> list = null;
            try
            {
                // A missing file, an unreadable file or unparseable data lands in the catch, which
                // returns with the current strokes untouched.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    StrokeCollection sc = new StrokeCollection(fs);
                    fs.Close();
                    list = sc.ToList();
                }
            }
            catch(Exception e )
            {
                return;
            }

            // Reached only after a successful read. Existing strokes are replaced, and
            // IsInkChanged is left as it was.
            Strokes.Clear();
            if (list != null && list.Count > 0)
                KTCore.ObjectEx.AddRange(Strokes, list);
        }

        public void SaveStrokes(string path)
        {
            try
            {
                // FileMode.Create truncates an existing file. Any exception is caught and dropped,
                // so the method returns normally either way.
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    Strokes.Save(fs);
                }
            }
            catch (Exception e)
            {

            }
        }

        string GetDownTimeNow()
        {
            DateTime now = DateTime.Now;
            // Formats year through millisecond as 17 fixed-width digits, then appends the unpadded
            // counter, which advances for the next instance.
            return string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}{6:D3}{7}",
                now.Year,
                now.Month,
                now.Day,
                now.Hour,
                now.Minute,
                now.Second,
                now.Millisecond,
                _index++);
        }

 

        public string Created { get; private set; }
        public long Id { get; set; }

        public bool IsInkChanged { get; set; }



        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // The event is handled without calling base, so mouse presses do not reach InkCanvas's
            // own handling.
            this.Focus();
            e.Handled  =true;
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {

            base.OnPreviewMouseUp(e);
        }

        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            this.Focus();


            // Set on every touch down and move, so finger contact does not draw even if
            // EditingMode was changed in between.
            this.EditingMode = InkCanvasEditingMode.None;
            base.OnPreviewTouchDown(e);
        }

        protected override void OnPreviewTouchMove(TouchEventArgs e)
        {        
            this.EditingMode = InkCanvasEditingMode.None;

            base.OnPreviewTouchMove(e);
        }


        protected override void OnStrokeErased(RoutedEventArgs e)
        {


            base.OnStrokeErased(e);

            // Nothing in this class clears the flag after it is set.
            IsInkChanged = true;
        }

        protected override void OnStrokeCollected(InkCanvasStrokeCollectedEventArgs e)
        {
            base.OnStrokeCollected(e);

            IsInkChanged = true;
        }
    }
}
