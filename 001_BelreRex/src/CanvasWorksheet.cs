namespace BelreRex
{
    using System;
    using System.Windows.Forms;

    public partial class CanvasControl
    {
        // provisional: a press on an element
        private void picBox_MouseDown(object sender, MouseEventArgs e)
        {
            throw new NotImplementedException();
        }

        // provisional: reads the XML that SaveToXML writes
        private bool OpenXML(string fileName, bool outside)
        {
            throw new NotImplementedException();
        }
    }
}
