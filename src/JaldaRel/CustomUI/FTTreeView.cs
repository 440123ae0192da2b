using System;
using System.Windows.Forms;

namespace JaldaRel.CustomUI
{
    /// <summary>
    /// Custom System.Windows.Forms.TreeView class
    /// </summary>
    public class FTTreeView: TreeView
    {

        private bool ignoreEvents;

        /// <summary>
        /// Setter and getter for IgnoreEvents.
        /// </summary>
        public bool IgnoreEvents
        {
            get
            {
                return this.ignoreEvents;
            }
            set
            {
                this.ignoreEvents = value;
            }
        }

        
        /// <summary>
        /// Processes window messages, ignoring left mouse button double clicks.
        /// </summary>
        /// <param name="m">The Window Message</param>
        protected override void WndProc(ref Message m)
        {
            // Listen for operating system messages
            switch (m.Msg)
            {
                // The WM_LBUTTONDBLCLK message is sent when the user 
                // double-clicks the left mouse button while the cursor 
                // is in the client area of a window.
                case 0x203: // WM_LBUTTONDBLCLK
                    // The double-click message is consumed before base processing. Neither the
                    // tree view's default handling nor its double-click events ever see it.
                    m.Result = IntPtr.Zero;
                    return; // ignore the message;
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// BeforeCheck event handler.
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected override void OnBeforeCheck(TreeViewCancelEventArgs e)
        {
            // While IgnoreEvents is true, BeforeCheck handlers are not raised. e.Cancel stays
            // unchanged, so the check change itself still goes ahead.
            if (this.IgnoreEvents)
            {
                return;
            }

            base.OnBeforeCheck(e);
        }
    }
}
