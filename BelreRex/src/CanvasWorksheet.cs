/*
 * Builds a canvas of worksheet elements, loads sheets saved as XML, and handles presses and drags
 * on elements and on the empty panel. OpenFile records the sheet's folder, then tries OpenXML,
 * which walks the Page's Element nodes through XmlElements and XmlArea. XmlElements sets the
 * global font size and colours for each element before creating it, and OpenXML restores them
 * afterwards. Element state lives in els, and picNum indexes the element just created or pressed;
 * the cross tpb gives the insertion origin. AreaSwitch collapses or expands an area by shifting
 * every element below it and hiding or showing the area's contents.
 */
namespace BelreRex
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;
    using ioman;

    public partial class CanvasControl
    {
        // the page last shown by OpenXML, for MBB
        private string shownFile = "";

        /// <summary>
        /// Builds the control tree. panel1 sits inside canvas and receives the mouse handlers;
        /// canvas and both scroll bars sit on this control, and the two scroll bars share one
        /// ValueChanged handler.
        /// </summary>
        public CanvasControl()
        {
            this.els = new Elements[1];
            this.localpath = "";
            this.homeFile = "";
            this.backFile = "";
            this.vp = new Visual();

            this.canvas = new Panel();
            this.canvas.Location = new Point(0, 0);
            this.canvas.BackColor = Color.White;
            this.panel1 = new Panel();
            this.panel1.Location = new Point(0, 0);
            this.panel1.BackColor = Color.White;
            this.panel1.MouseDown += new MouseEventHandler(this.panel1_MouseDown);
            this.panel1.MouseMove += new MouseEventHandler(this.panel1_MouseMove);
            this.panel1.MouseUp += new MouseEventHandler(this.panel1_MouseUp);
            this.canvas.Controls.Add(this.panel1);

            this.hScrollBar1 = new HScrollBar();
            this.vScrollBar1 = new VScrollBar();
            this.hScrollBar1.ValueChanged += new EventHandler(this.ScrollBars_ValueChanged);
            this.vScrollBar1.ValueChanged += new EventHandler(this.ScrollBars_ValueChanged);
            this.Controls.Add(this.hScrollBar1);
            this.Controls.Add(this.vScrollBar1);
            this.Controls.Add(this.canvas);

            // timer1 paces the scrolling while a drag is at an edge, timer2 tells a click from a drag
            this.timer1 = new Timer();
            this.timer1.Interval = 100;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            this.timer2 = new Timer();
            this.timer2.Interval = 250;
            this.timer2.Tick += new EventHandler(this.timer2_Tick);

            // Four gray strips form the sides of the selection band. They start at size 0 and get
            // their bounds only in panel1_MouseMove.
            this.pbGrid = new PictureBox[4];
            for (int i = 0; i < 4; i++)
            {
                this.pbGrid[i] = new PictureBox();
                this.pbGrid[i].BackColor = Color.Gray;
                this.pbGrid[i].Size = new Size(0, 0);
            }

            this.tpb = new PictureBox();
            // tpb exists before this simulated left click at (1,1). It is the same call OpenXML
            // makes to put the insertion point at the top left.
            this.panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        }

        /// <summary>
        /// Opens a sheet: the XML that SaveToXML writes, or else one of the older text formats.
        /// Links and the math book then resolve beside the file, and the sheet counts as unchanged.
        /// </summary>
        public bool OpenFile(string fileName, bool outside)
        {
            string full = Path.GetFullPath(fileName);
            // localpath keeps the trailing separator, so dir/a.xml gives dir/ and a name can be
            // appended directly.
            this.localpath = Path.GetDirectoryName(full) + Path.DirectorySeparatorChar;
            this.homeFile = full;
            // || short-circuits, so OpenCanvas runs only when OpenXML returns false. That happens
            // for a file that fails to parse as XML or whose root is not Page; other exceptions
            // reach the caller.
            bool opened = this.OpenXML(fileName, outside) || this.OpenCanvas(fileName, outside);
            // Cleared after loading, so whatever the loaders marked as edited does not count as a
            // change.
            this.edited = false;
            return opened;
        }

        // a press on an element
        private void picBox_MouseDown(object sender, MouseEventArgs e)
        {
            this.FindForm().Focus();
            Elements element = (Elements)sender;
            // IndexOf gives -1 for a sender not stored in els, and such a press returns before any
            // state changes.
            int num = Array.IndexOf(this.els, element);
            if (num < 0)
                return;

            // The error and advice popups leave panel1 on every press that gets past the els
            // check.
            this.panel1.Controls.Remove(this.err);
            this.panel1.Controls.Remove(this.adv);
            this.mousedown = true;
            this.xPos = e.X;
            this.yPos = e.Y;
            this.timer1.Enabled = true;

            // a press on the selection drags it; a quick release edits the element (picBox_MouseUp)
            if (element.select)
            {
                this.picNum = num;
                this.PickUp();
                this.timer2.Enabled = true;
                return;
            }

            // the element edited before is finished
            if (this.inPic && this.picNum != num && this.picNum < this.els.Length && this.els[this.picNum] != null)
            {
                Elements previous = this.els[this.picNum];
                // The recalculation decision is read from the previous element before UnSel runs.
                // Only an equation whose dec.sync is false triggers it, and only with
                // autorecalc_ISO set to 1.
                bool recalc = LangSelection.autorecalc_ISO == 1 && previous.et == ElType.Equ && !previous.dec.sync;
                this.UnSel(this.picNum);
                this.inPic = false;
                if (recalc)
                    this.ReCalc(false);
                // num is taken from els again after UnSel and ReCalc, so it matches els as those
                // calls leave it.
                num = Array.IndexOf(this.els, element);
            }

            if (this.IsSelected())
                this.SelectInRectangle(new Point(-9, -9), new Point(-9, -9));
            if (this.panel1.Controls.Contains(this.tpb))
                this.panel1.Controls.Remove(this.tpb);

            this.picNum = num;
            // The outer 3 pixels form the frame. For a 100×40 element, a press at (98, 20) is on
            // the frame because 98 >= 97.
            bool border = e.X < 3 || e.Y < 3 || e.X >= element.Width - 3 || e.Y >= element.Height - 3;

            if (element.et == ElType.Are)
            {
                this.inPic = false;
                // The 12×12 box at the top left of an area's top line is the [-]/[+] switch.
                // mousedown is reset so the press starts no drag.
                if (element.are.top && e.X < 12 && e.Y < 12)
                {
                    this.mousedown = false;
                    this.AreaSwitch(num);
                    return;
                }

                // a collapsed area moves with what it holds
                int bottom = element.are.top && element.are.collapsed ? this.AreaBottom(num) : -1;
                // AreaInner is called only when a bottom line exists. With inner null, the area
                // line is picked up alone.
                int[] inner = bottom >= 0 ? this.AreaInner(num, bottom) : null;
                if (inner != null)
                {
                    this.SelectElement(num);
                    this.SelectElement(bottom);
                    for (int i = 0; i < inner.Length; i++)
                        this.SelectElement(inner[i]);
                    this.PickUp();
                    this.timer2.Enabled = true;
                    return;
                }
                // Unlike the collapsed case above, timer2 is not started for an area line picked
                // up alone.
                this.PickUp();
                return;
            }

            this.inPic = true;
            element.BringToFront();
            if (element.et == ElType.Equ)
            {
                // Click positions are shifted by 3 pixels into the content inside the frame, and
                // the result of the element's Click is drawn into slot num.
                this.PicDraw(element.vis.Click(element.equation, e.X - 3, e.Y - 3), num, true);
            }
            else if (element.et == ElType.Txt)
            {
                this.PicDraw(element.txt.Click(element.equation, e.X - 3, e.Y - 3), num, true);
            }
            else if (element.et == ElType.Pic)
            {
                // the black corner at the bottom right resizes, elsewhere the mouse draws
                if (e.X >= element.Width - 6 && e.Y >= element.Height - 6)
                {
                    element.pic.resize = true;
                    // border is cleared so that a press on the resize corner, which lies in the
                    // frame, does not also pick the element up.
                    border = false;
                }
                else
                {
                    element.pic.Click(e.X, e.Y);
                }
                // The picture is redrawn, the element takes the new bitmap's size, and Sizer then
                // runs for that size.
                element.Image = element.pic.Init(Color.Black).bmp;
                element.Size = element.Image.Size;
                this.Sizer();
            }

            // the frame picks the element up
            if (border)
                this.PickUp();
        }

        // [-]/[+] of an area's top line: the inner elements hide on the top line, or come back
        private void AreaSwitch(int top)
        {
            Elements head = this.els[top];
            // Without a bottom line or an inner list, nothing changes.
            int bottom = this.AreaBottom(top);
            if (bottom < 0)
                return;
            int[] inner = this.AreaInner(top, bottom);
            if (inner == null)
                return;

            // member marks the top line, the bottom line and the inner elements, so the shifting
            // loops leave them alone.
            bool[] member = new bool[this.els.Length];
            member[top] = member[bottom] = true;
            for (int i = 0; i < inner.Length; i++)
                member[inner[i]] = true;

            if (!head.are.collapsed)
            {
                int end = this.els[bottom].Location.Y;
                // collapsedHeight is the gap between the top and bottom lines. A top at Y=100 and
                // a bottom at Y=300 give 200, so an outside element at Y=350 moves up to 150.
                head.are.collapsedHeight = end - head.Location.Y;
                for (int i = 0; i < this.els.Length; i++)
                    if (!member[i] && this.els[i].Location.Y > end)
                        this.els[i].Location = new Point(this.els[i].Location.X, this.els[i].Location.Y - head.are.collapsedHeight);

                for (int i = 0; i < inner.Length; i++)
                {
                    Elements element = this.els[inner[i]];
                    // aloc keeps each inner element's offset from the top line; an element at
                    // Y=180 under a top at 100 stores 80, which expanding adds back.
                    element.aloc = new Point(element.Location.X, element.Location.Y - head.Location.Y);
                    element.Location = new Point(element.Location.X, head.Location.Y);
                    element.Hide();
                }
                // The bottom line is parked one pixel under the top line and hidden; expanding
                // moves it back down by collapsedHeight.
                this.els[bottom].Location = new Point(this.els[bottom].Location.X, head.Location.Y + 1);
                this.els[bottom].Hide();
                head.are.collapsed = true;
            }
            else
            {
                // Outside elements lower than the top line plus one move down by collapsedHeight,
                // reversing the collapse shift.
                for (int i = 0; i < this.els.Length; i++)
                    if (!member[i] && this.els[i].Location.Y > head.Location.Y + 1)
                        this.els[i].Location = new Point(this.els[i].Location.X, this.els[i].Location.Y + head.are.collapsedHeight);

                for (int i = 0; i < inner.Length; i++)
                {
                    Elements element = this.els[inner[i]];
                    element.Location = new Point(element.Location.X, head.Location.Y + element.aloc.Y);
                    // (-1,-1) marks the element as not inside a collapsed area, the same value the
                    // Elements constructor sets.
                    element.aloc = new Point(-1, -1);
                    element.Show();
                }
                this.els[bottom].Location = new Point(this.els[bottom].Location.X, head.Location.Y + head.are.collapsedHeight);
                this.els[bottom].Show();
                head.are.collapsed = false;
            }

            // The top line is redrawn at canvas width minus 6 for its new state, and the sheet
            // counts as edited.
            this.PicDraw(head.are.Init(this.canvas.Width - 6).bmp, top, false);
            this.edited = true;
        }

        // the selection band from pnt to the mouse
        private void panel1_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves do nothing unless pressed is set, which happens outside these handlers, and
            // the left button is held.
            if (!this.pressed || e.Button != MouseButtons.Left)
                return;

            this.tpnt = new Point(e.X, e.Y);
            // from becomes the top-left corner. A press at (50,40) with the mouse at (20,60) gives
            // from (20,40) and to (50,60), so the top strip is 31×1 at (20,40).
            Point from = new Point(Math.Min(this.pnt.X, this.tpnt.X), Math.Min(this.pnt.Y, this.tpnt.Y));
            Point to = new Point(Math.Max(this.pnt.X, this.tpnt.X), Math.Max(this.pnt.Y, this.tpnt.Y));

            this.pbGrid[0].Bounds = new Rectangle(from.X, from.Y, to.X - from.X + 1, 1);
            this.pbGrid[1].Bounds = new Rectangle(from.X, to.Y, to.X - from.X + 1, 1);
            this.pbGrid[2].Bounds = new Rectangle(from.X, from.Y, 1, to.Y - from.Y + 1);
            this.pbGrid[3].Bounds = new Rectangle(to.X, from.Y, 1, to.Y - from.Y + 1);
            // The selection is recomputed on every move, so it shrinks as well as grows with the
            // band.
            this.SelectInRectangle(from, to);
        }

        private void panel1_MouseUp(object sender, MouseEventArgs e)
        {
            // Only a release that ends a band drag acts: the strips leave panel1 and edge
            // scrolling stops.
            if (!this.pressed)
                return;

            this.pressed = false;
            for (int i = 0; i < 4; i++)
                this.panel1.Controls.Remove(this.pbGrid[i]);
            this.timer1.Enabled = false;
        }

        // reads what SaveToXML writes; false when the file is not that XML
        private bool OpenXML(string fileName, bool outside)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                using (FileStream stream = File.OpenRead(fileName))
                    document.Load(stream);
            }
            catch (XmlException)
            {
                // Only a parse error means "not this format"; exceptions from File.OpenRead reach
                // the caller.
                return false;
            }
            // A parsed document still counts as this format only when its root element is Page.
            if (document.DocumentElement == null || document.DocumentElement.Name != "Page")
                return false;

            // The global font size and colours are saved because XmlElements overwrites them for
            // each element. The finally block restores them even when loading throws.
            int fontSize = LangSelection.fontsize_ISO;
            Color[] colors = LangSelection.clr;

            // a whole sheet starts at the top left, a paste at the cross
            if (outside)
                this.panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));

            try
            {
                // Positions in the file are offsets from tpb's location, so the content lands at
                // the cross.
                this.XmlElements(document.DocumentElement, this.tpb.Location, outside, false, fontSize, colors);
            }
            finally
            {
                LangSelection.fontsize_ISO = fontSize;
                LangSelection.clr = colors;
            }

            if (outside)
            {
                // backFile changes only when a different file is shown. With A shown, opening B
                // makes backFile A; opening B again leaves it A.
                string full = Path.GetFullPath(fileName);
                if (this.shownFile != full)
                    this.backFile = this.shownFile;
                this.shownFile = full;
            }

            this.Sizer();
            this.tpb.BringToFront();
            this.inPic = false;
            // Recalculation follows only a whole-sheet load with autorecalc_ISO equal to 1.
            if (outside && LangSelection.autorecalc_ISO == 1)
                this.ReCalc(true);
            return true;
        }

        // the <Element> nodes under node; those of a collapsed area stay hidden
        private void XmlElements(XmlNode node, Point origin, bool outside, bool hidden, int fontSize, Color[] colors)
        {
            // Only direct children named Element are read here; an area's contents are its child
            // nodes and are read by the recursion below.
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Name != "Element")
                    continue;

                string type = ((XmlElement)child).GetAttribute("Type");
                string size = XmlValue(child, "FontSize");
                // Each element takes its font size and colours 0 and 2 from the file, falling back
                // to the saved values; colours 1 and 3 come from the saved array in every case.
                LangSelection.fontsize_ISO = size != null ? Convert.ToInt32(size) : fontSize;
                LangSelection.clr = new Color[]
                {
                    XmlValue(child, "CLR0") != null ? Color.FromArgb(Convert.ToInt32(XmlValue(child, "CLR0"))) : colors[0],
                    colors[1],
                    XmlValue(child, "CLR2") != null ? Color.FromArgb(Convert.ToInt32(XmlValue(child, "CLR2"))) : colors[2],
                    colors[3]
                };
                // Y is shifted by origin.Y. X is read only for non-area elements, since area lines
                // start at the scroll position.
                int y = Convert.ToInt32(XmlValue(child, "Y")) + origin.Y;

                if (type == "Are")
                {
                    // An area node with an hr child is a single line: not a top, with no bottom
                    // line and no children read.
                    if (XmlValue(child, "hr") != null)
                    {
                        this.XmlArea(y, false, false, outside, hidden);
                        continue;
                    }

                    bool collapse = XmlValue(child, "Collapse") == bool.TrueString;
                    string bottom = XmlValue(child, "BottomY");
                    // BottomY is the bottom line's offset from the top line; for a collapsed area
                    // it also becomes collapsedHeight.
                    int top = this.XmlArea(y, true, collapse, outside, hidden);
                    if (collapse && bottom != null)
                        this.els[top].are.collapsedHeight = Convert.ToInt32(bottom);

                    // Children of a collapsed area load hidden, and hidden passes down through
                    // nested areas.
                    this.XmlElements(child, origin, outside, hidden || collapse, fontSize, colors);
                    // The colours are reset to the top line's own copy, so the bottom line matches
                    // the top rather than the last child.
                    LangSelection.clr = (Color[])this.els[top].are.clr.Clone();
                    // The bottom line goes to y plus BottomY, or one pixel under the top when
                    // collapsed, where AreaSwitch parks it. Y=100 with BottomY 200 gives 300, or
                    // 101 when collapsed.
                    if (bottom != null)
                        this.XmlArea(collapse ? y + 1 : y + Convert.ToInt32(bottom), false, false, outside, hidden || collapse);
                    continue;
                }

                int x = Convert.ToInt32(XmlValue(child, "X")) + origin.X;
                if (type == "Equ")
                {
                    // After OnlyFileOpener or ElementsAdd, the code treats els[picNum] as the new
                    // element, and the AlterX and Hide steps below rely on this.
                    this.OnlyFileOpener(XmlValue(child, "String"), x, y, ElType.Equ, string.Empty, false, outside);
                }
                else if (type == "Txt")
                {
                    this.OnlyFileOpener(XmlValue(child, "String"), x, y, ElType.Txt,
                        XmlValue(child, "a") ?? string.Empty, XmlValue(child, "b") == bool.TrueString, outside);
                }
                else if (type == "Pic")
                {
                    // PictureControl loads only from a file
                    string hex = XmlValue(child, "value");
                    // value holds two hex digits per byte, so FF00 gives {255, 0}.
                    byte[] data = new byte[hex.Length / 2];
                    for (int i = 0; i < data.Length; i++)
                        data[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
                    string file = Path.GetTempFileName();
                    this.ElementsAdd(x, y, ElType.Pic, string.Empty, false);
                    try
                    {
                        File.WriteAllBytes(file, data);
                        this.els[this.picNum].pic.Browse(file);
                    }
                    finally
                    {
                        // The temporary file is deleted even if Browse throws.
                        File.Delete(file);
                    }
                    this.els[this.picNum].Image = this.els[this.picNum].pic.Init(Color.White).bmp;
                    this.els[this.picNum].Size = this.els[this.picNum].Image.Size;
                    // Only when outside is false, the non-whole-sheet case, does each loaded
                    // picture join the selection.
                    if (!outside)
                        this.SelectElement(this.picNum);
                }
                else
                {
                    // Unknown types skip the steps below, which would otherwise act on whatever
                    // els[picNum] held before.
                    continue;
                }

                // AlterX is shifted by origin.X, while AlterY stays an offset from the area's top
                // line, the form in which AreaSwitch stores aloc.
                if (XmlValue(child, "AlterX") != null && XmlValue(child, "AlterY") != null)
                    this.els[this.picNum].aloc = new Point(
                        Convert.ToInt32(XmlValue(child, "AlterX")) + origin.X,
                        Convert.ToInt32(XmlValue(child, "AlterY")));
                if (hidden)
                    this.els[this.picNum].Hide();
            }
        }

        // one line of an area, as INSERTAREA draws it
        private int XmlArea(int y, bool top, bool collapsed, bool outside, bool hidden)
        {
            // Area lines start at the horizontal scroll position. markSelected is true only while
            // drawing a line that is not part of a whole-sheet load.
            this.ElementsAdd(this.hScrollBar1.Value, y, ElType.Are, string.Empty, false);
            this.els[this.picNum].are.top = top;
            this.els[this.picNum].are.collapsed = collapsed;
            this.markSelected = !outside;
            this.PicDraw(this.els[this.picNum].are.Init(this.canvas.Width - 6).bmp, this.picNum, false);
            this.markSelected = false;
            if (hidden)
                this.els[this.picNum].Hide();
            // Callers use the returned index to reach this line later, for example to set
            // collapsedHeight.
            return this.picNum;
        }

        // text of the child element name, or null
        private static string XmlValue(XmlNode node, string name)
        {
            // node[name] is the first child element with that name. A missing child gives null,
            // and an empty one gives an empty string.
            XmlNode value = node[name];
            return value != null ? value.InnerText : null;
        }
    }
}
