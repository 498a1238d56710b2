/*
 * A tab page, titled with a dynamic data command's name, that edits the command's public
 * properties in a PropertyGrid filling the page. The grid is built in code after
 * InitializeComponent, and Enable shows or hides it rather than disabling it.
 */
using System;
using System.Windows.Forms;
using TIPSSystem.DynamicData;

namespace SimpleIPS
{
    public class SDDTabPage : TabPage, IDDCommandTabPage
    {
        private PropertyGrid propGrid;

        public IddCommand DDCommand { get; protected set; }

        /// <summary>
        /// cmd must not be null, since its Name is read for the tab text before the body runs.
        /// </summary>
        public SDDTabPage(IddCommand cmd) : base(cmd.Name)
        {
            DDCommand = cmd;
            InitializeComponent();
            BackColor = System.Drawing.SystemColors.Control;

            propGrid = new PropertyGrid();
            this.SuspendLayout();

            propGrid.Dock = DockStyle.Fill;
            propGrid.Location = new System.Drawing.Point(0, 0);
            propGrid.Name = "propertyGrid1";
            propGrid.Size = new System.Drawing.Size(130, 130);
            propGrid.TabIndex = 0;
            propGrid.BackColor = System.Drawing.SystemColors.Control;
            propGrid.CommandsBackColor = System.Drawing.SystemColors.Control;
            propGrid.HelpBackColor = System.Drawing.SystemColors.Control;
            propGrid.ViewBackColor = System.Drawing.SystemColors.Control;
            propGrid.ViewForeColor = System.Drawing.Color.FromArgb(1, 1, 1);

            Controls.Add(propGrid);
            this.ResumeLayout(false);

            propGrid.SelectedObject = this.DDCommand;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SDDTabPage
            // 
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Setting SelectedObject to null and back makes the grid re-read every property. Values
        /// changed elsewhere then show whenever the page is invalidated.
        /// </summary>
        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            base.OnInvalidated(e);
            object save = this.propGrid.SelectedObject;
            this.propGrid.SelectedObject = null;
            this.propGrid.SelectedObject = save;
        }

        public void Enable(bool enable)
        {
            propGrid.Visible = enable;
        }

        public bool DataBuilderEnabled { get; set; }

        public event EventHandler<DDEventArgs> BuildEvent;
    }
}
