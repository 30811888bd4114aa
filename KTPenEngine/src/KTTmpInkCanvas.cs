/*
 * Temporary InkCanvas that copies a KTInkCanvas's background, drawing attributes and editing mode,
 * and collects a stroke through its own renderer. It then moves that stroke to the bound canvas
 * and hides itself. SetBindInk must be called first, because OnStrokeCollected uses the bound
 * canvas.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using System.Windows.Automation.Text;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Threading;
using System.Windows.Input.StylusPlugIns;
namespace KTPenEngine
{
    internal class KTTmpInkCanvas : InkCanvas
    {
        bool m_isneedclear = false;
        KTInkCanvas m_bindInk = null;
        MyTmpDynamicRenderer m_renderer = new MyTmpDynamicRenderer();

        public KTTmpInkCanvas()
        {
            DynamicRenderer = m_renderer;
        }

        public void SetBindInk(KTInkCanvas _bindInk)
        {
            m_bindInk = _bindInk;
            Visibility = Visibility.Visible;
            Background = _bindInk.Background;
            DefaultDrawingAttributes = m_bindInk.DefaultDrawingAttributes;
            EditingMode = m_bindInk.EditingMode;
        }

        public void ClearBindInk(bool bMustClear = false)
        {
            if (m_bindInk != null || Visibility != Visibility.Hidden)
            {
                // Hides only when forced or when the renderer reports no stroke in progress, so an
                // unforced call mid-stroke keeps the overlay visible.
                if (bMustClear || m_renderer.IsDrawing() == false)
                {
                    m_bindInk = null;
                    Visibility = Visibility.Hidden;
                }
            }
        }

        protected override void OnStrokeCollected(InkCanvasStrokeCollectedEventArgs e)
        {
            // Cloned before Clear, which would otherwise empty the strokes just handed over.
            // ClearBindInk runs last because it sets m_bindInk to null.
            m_bindInk.AddStrokes(Strokes.Clone());
            Strokes.Clear();
            base.OnStrokeCollected(e);
            ClearBindInk(true);
        }
    }
}
