/*
 * Hosts a LoadingCircle control so it can sit in tool strips, menus and status strips, and the
 * designer attribute offers it for every tool strip kind. The constructor builds the circle, and
 * the preferred size comes from the circle. The property exposing the circle is serialized by
 * content, so the designer saves the circle's own settings with the form.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing;

namespace CYRERIO.Controls.UI
{
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.All)]
    public class LoadingCircleToolStripMenuItem : ToolStripControlHost
    {
        #region Constructor

        public LoadingCircleToolStripMenuItem()
            : base(new LoadingCircle())
        { }

        #endregion

        #region ToolStripControlHost Overrides

        public override Size GetPreferredSize(Size constrainingSize)
        {
            return LoadingCircleControl.GetPreferredSize(constrainingSize);
        }

        protected override void OnSubscribeControlEvents(Control control)
        {
            base.OnSubscribeControlEvents(control);
        }

        protected override void OnUnsubscribeControlEvents(Control control)
        {
            base.OnUnsubscribeControlEvents(control);
        }

        #endregion

        #region Properties

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [RefreshProperties(RefreshProperties.All)]
        public LoadingCircle LoadingCircleControl
        {
            get { return Control as LoadingCircle; }
        }

        #endregion
    }
}
