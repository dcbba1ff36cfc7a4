/*
 * Stacks added controls vertically in a panel that scrolls, putting each new control below the
 * summed heights of the controls already inside it while keeping its own X position. A public
 * counter goes up by one on each AddControl call.
 */
using System.Drawing;
using System.Windows.Forms;

namespace FenriRen
{
    public class MyPanel :Panel
    {
        private Color[] ControlsColor;
        public int ColorIndex=0;
        public int index = 0;
        private System.ComponentModel.Container components = null;
        public MyPanel()
        {
            InitializeComponent();
        }
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        public void AddControl(Control Item)
        {
            // The new item's Y is the total height of the current children, so children 20 and 30
            // high put it at Y=50.
            int point=0;
            foreach (Control c in this.Controls)
            {
                point += c.Height;
            }
            Item.Location = new System.Drawing.Point(Item.Location.X,point);
            this.Controls.Add(Item);
            index++;
        }
        
        private void InitializeComponent()
        {
            this.AutoScroll = true;
        }
    }
}
