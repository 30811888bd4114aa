/*
 * DynamicRenderer that tracks whether a stylus contact is in progress, and
 * KTTmpInkCanvas.ClearBindInk reads it before hiding.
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
    public class MyTmpDynamicRenderer : DynamicRenderer
    {

        private bool m_isDrawing = false;
        public bool IsDrawing()
        {
            return m_isDrawing;
        }

        /// <summary>
        /// The Processed callbacks run on the application thread after the pen thread has handled
        /// the event, so m_isDrawing changes on the application thread.
        /// </summary>
        protected override void OnStylusUpProcessed(object callbackData, bool targetVerified)
        {
            m_isDrawing = false;
            base.OnStylusUpProcessed(callbackData, targetVerified);
        }

        protected override void OnStylusDownProcessed(object callbackData, bool targetVerified)
        {
            m_isDrawing = true;
            base.OnStylusDownProcessed(callbackData, targetVerified);
        }
     
    }
}
