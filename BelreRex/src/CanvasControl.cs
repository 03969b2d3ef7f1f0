/*
 * Hosts a scrolling worksheet whose items (equations, text blocks, pictures and paired area
 * markers) live in the els array as child controls of panel1, which moves under the canvas by the
 * negated scroll bar values. Mouse handlers place a red 9-pixel cursor box (tpb), snap items to a
 * 9-pixel grid, drag or rubber-band select them, and pass in-item drags to the item's own
 * renderer. Insert turns key and menu commands into edits on els[picNum] while inPic is true.
 * Evaluation runs through Sorter's reading order: Definition rebuilds definitions, ParamsAbove
 * gathers those above an item, and Calculate draws the result. SaveToXML, OpenCanvas and
 * ExportHTML write or read the same items, and most paths end in PicDraw or Sizer so the scroll
 * range follows the content.
 */
namespace BelreRex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using ioman;

    public partial class CanvasControl : Control
    {
        /// <summary>
        /// File name under LangSelection.path used as the internal clipboard: COPY and CUT save the
        /// selection there and put the full path into clipboard, and PASTE recognises that exact
        /// path so it can reload the file instead of pasting text.
        /// </summary>
        public const string tempFile = "clipboard.sm";
        /// <summary>
        /// Decimal separator of the current culture, derived once in the static constructor.
        /// </summary>
        public static char sep;
        /// <summary>
        /// Argument separator as typed by the user; Insert rewrites a key equal to it into ';'
        /// before editing.
        /// </summary>
        public static char fun;
        /// <summary>
        /// Prefix put in front of link targets that are not rooted paths when OpenMathBook opens
        /// them.
        /// </summary>
        public string localpath;
        /// <summary>
        /// Files opened by the MBH and MBB commands through OpenMathBook.
        /// </summary>
        public string homeFile;
        public string backFile;
        /// <summary>
        /// Set to true by the editing, inserting and evaluating paths in Insert and Calculate.
        /// </summary>
        public bool edited;
        public string[] title;
        /// <summary>
        /// Shared by all instances: holds either the temp clipboard file path, plain text to paste,
        /// or an oversized result that Calculate moved there.
        /// </summary>
        public static string clipboard;

        /// <summary>
        /// True while a mouse button is held over an item; picBox_MouseMove drags or edits only
        /// while it is set, and picBox_MouseUp clears it.
        /// </summary>
        protected bool mousedown;
        /// <summary>
        /// When true the sheet refuses edits: Insert accepts only COPY and the book navigation
        /// commands, drags stop, and Sizer neither adds a screen of margin nor counts the cursor
        /// box.
        /// </summary>
        protected bool asterik;
        /// <summary>
        /// 9 × 9 cursor box drawn as a red cross by panel1_MouseDown; its location is the insertion
        /// point for new items and the origin for items loaded by OpenCanvas.
        /// </summary>
        protected PictureBox tpb;
        protected Visual vp;
        /// <summary>
        /// err shows a calculation error at the evaluated item; adv is the hover panel for an
        /// equation's defined values, and its error field remembers which equation text it was
        /// built for.
        /// </summary>
        protected ErrorProvider err;
        protected ErrorProvider adv;

        /// <summary>
        /// X and Y hold the grid-snapped insertion point; picNum indexes the current item in els;
        /// xPos and yPos are the grab offset subtracted from the pointer during a drag.
        /// </summary>
        protected int X, Y, picNum, xPos, yPos;
        /// <summary>
        /// True while els[picNum] is open for editing, so Insert sends keystrokes into it instead
        /// of creating a new item.
        /// </summary>
        protected bool inPic;
        /// <summary>
        /// Set by PickUp: while true, mouse moves relocate the item (or the whole selection) rather
        /// than editing inside it.
        /// </summary>
        protected bool IsPickedUp;
        /// <summary>
        /// Thickness in pixels of both scroll bars; the setter lays the whole control out again at
        /// its current size.
        /// </summary>
        private int scrolllength = 9;
        public int ScrollLength
        {
            get => this.scrolllength;
            set
            {
                this.scrolllength = value;
                this.CanvasResize(this.Width, this.Height);
            }
        }
        /// <summary>
        /// Throttle for auto-scroll: timer1 sets it on each tick and the drag code clears it after
        /// one 10-pixel step, so scrolling speed follows the timer interval rather than the rate of
        /// mouse events.
        /// </summary>
        protected bool scrollDue;

        protected Graphics g, gg;
        protected Brush brush;
        protected Timer timer1;
        protected Timer timer2;
        public HScrollBar hScrollBar1;
        public VScrollBar vScrollBar1;
        protected Panel panel1, canvas;
        /// <summary>
        /// All sheet items, indexed by picNum; ElementsAdd reuses a null last slot instead of
        /// growing, and PictureDelete shrinks and compacts the array after removing an item.
        /// </summary>
        public Elements[] els;

        /// <summary>
        /// Scratch bitmap for the framed image of the item being redrawn; each redraw allocates a
        /// new one and hands it to the item as its Image.
        /// </summary>
        private Bitmap page;
        /// <summary>
        /// Read by PicDraw: when set, the redrawn item is flagged selected and gets a gray frame.
        /// Callers set it just around one PicDraw call and clear it afterwards.
        /// </summary>
        private bool markSelected;
        /// <summary>
        /// Reading order captured by PickUp when a drag starts; picBox_MouseUp compares it with the
        /// order after the drop and recalculates only when they differ.
        /// </summary>
        private int[] orderBeforeDrag;
        /// <summary>
        /// Guards UnSel's recursion so unselecting a top area marker handles its inner items and
        /// bottom marker once, without re-entering the area step for the markers themselves.
        /// </summary>
        private bool unselectingArea;

        /// <summary>
        /// pnt receives the cursor centre (X + 4, Y + 4) when a real press starts, together with
        /// pressed set to true.
        /// </summary>
        private Point pnt, tpnt;
        private bool pressed;

        private Bitmap FillV;
        private Bitmap FillH;
        /// <summary>
        /// Four boxes added to panel1 at zero size on every real press and brought to the front.
        /// </summary>
        private PictureBox[] pbGrid;
        private Brush brsh;

        /// <summary>
        /// Formats 0.5 with the current culture and strips the zero and the five, leaving the
        /// separator: "0.5" gives '.', "0,5" gives ','. fun becomes ',' for a dot culture and ';'
        /// otherwise, and clipboard starts empty.
        /// </summary>
        static CanvasControl()
        {
            sep = Convert.ToChar(Convert.ToString(0.5).TrimStart('0').TrimEnd('5'));
            fun = sep == '.' ? ',' : ';';
            clipboard = "";
        }

        /// <summary>
        /// Appends a new item of type et at (x, y) with the default font size and colours, wires
        /// the three mouse handlers, adds it to panel1 and opens it for editing. The array grows by
        /// one only when its last slot is occupied; a null last slot is reused, so a one-slot array
        /// left empty by PictureDelete gets its item at index 0. Example: three filled slots become
        /// four and the item goes to index 3. els must hold at least one slot, since its last slot
        /// is read first.
        /// </summary>
        public void ElementsAdd(int x, int y, ElType et, string link, bool bold)
        {
            int length = this.els.Length + 1;
            if (this.els[length - 2] != null)
            {
                Elements[] elementsArray = this.els;
                this.els = new Elements[length];

                for (int i = 0; i < elementsArray.Length; i++)
                    this.els[i] = elementsArray[i];
            }
            // The new item is always the last slot, and picNum now points at it, so the calls that
            // follow act on it.
            this.picNum = this.els.Length - 1;
            this.els[this.picNum] = new Elements(
                "", false, LangSelection.fontsize_ISO, LangSelection.clr, et, link, bold
            );
            this.els[this.picNum].Location = new Point(x, y);
            this.els[this.picNum].MouseUp += new MouseEventHandler(this.picBox_MouseUp);
            this.els[this.picNum].MouseMove += new MouseEventHandler(this.picBox_MouseMove);
            this.els[this.picNum].MouseDown += new MouseEventHandler(this.picBox_MouseDown);
            this.panel1.Controls.Add(this.els[this.picNum]);
            this.inPic = true;
        }

        /// <summary>
        /// Removes els[picNum] from the panel and the array, recording its grid position in X and Y
        /// first so the cursor can return there. A one-slot array keeps its length with a null
        /// slot; otherwise the array shrinks by one and the remaining items close up in order.
        /// picNum is reset to 0 afterwards, so callers that loop over els step their index back.
        /// </summary>
        public void PictureDelete(bool click)
        {
            // Snaps the item's position to the cursor grid: a location of (40, 58) gives (40 − 4)
            // / 9 = 4 and (58 − 4) / 9 = 6, so X = 36 and Y = 54.
            X = 9*(int)Math.Round((this.els[this.picNum].Location.X - 4)/9.0, 0);
            Y = 9*(int)Math.Round((this.els[this.picNum].Location.Y - 4)/9.0, 0);
            this.els[this.picNum].Hide();
            if (this.els.Length == 1)
            {
                this.panel1.Controls.Remove(this.els[this.picNum]);
                this.els[this.picNum] = null;
            }
            else
            {
                this.panel1.Controls.Remove(this.els[this.picNum]);
                this.els[this.picNum] = null;

                Elements[] elementsArray = this.els;
                int length = this.els.Length - 1;
                this.els = new Elements[length];
                int index = 0;

                // Copies the surviving items in order; the slot just nulled is skipped, so every
                // later item moves down one index.
                for (int i = 0; i < elementsArray.Length; i++)
                {
                    if (elementsArray[i] != null)
                        this.els[index++] = elementsArray[i];
                }

                this.picNum = 0;
            }

            // With click set, a synthetic left press at the old snapped spot puts the cursor box
            // where the item was; sender is null, so no rubber-band selection starts.
            if (click)
            {
                this.panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, X, Y, 0));
                this.canvas.Refresh();
            }
        }

        /// <summary>
        /// Arms one auto-scroll step; the drag code consumes it through scrollDue.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            scrollDue = true;
        }

        /// <summary>
        /// One-shot: disarms itself on its first tick; picBox_MouseUp takes a different path while
        /// it is still enabled.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            timer2.Enabled = false;
        }

        /// <summary>
        /// Lays the control out at w × h: the horizontal bar along the bottom, the vertical bar
        /// along the right, each scrolllength thick, and canvas filling the rest. Area markers are
        /// redrawn to the narrower of canvas and panel1 minus 6 so that, after PicDraw's 3-pixel
        /// padding on each side, they span exactly that width; ingrid is false so they get no black
        /// frame. Example: w = 500, h = 300 and a length of 9 give a 491 × 9 horizontal bar at y =
        /// 291.
        /// </summary>
        public void CanvasResize(int w, int h)
        {
            int length = this.scrolllength;
            this.Size = new Size(w, h);
            this.hScrollBar1.Size = new Size(this.Width - length, length);
            this.hScrollBar1.Location = new Point(0, this.Height - length);
            this.vScrollBar1.Size = new Size(length, this.Height - length);
            this.vScrollBar1.Location = new Point(this.Width - length, 0);
            this.canvas.Size = new Size(w - length, h - length);

            for (int i = 0; i < this.els.Length; i++)
                if (this.els[i] != null && this.els[i].et == ElType.Are)
                    this.PicDraw(this.els[i].are.Init(Math.Min(this.canvas.Width, this.panel1.Width) - 6).bmp, i, false);

            this.Sizer();
        }

        /// <summary>
        /// Puts bmp into item inc with a 3-pixel white margin and returns bmp unchanged. For an
        /// equation it first copies the rendered IMG into dec.img, so evaluation works on what is
        /// on screen even when bmp is null. A 40 × 20 bitmap becomes a 46 × 26 page drawn at (3,
        /// 3), with a frame from (1, 1) sized 43 × 23: black when ingrid (the item is being
        /// edited), then gray over it when markSelected, which also flags the item selected. With a
        /// null bmp only Sizer runs, which the move and click paths rely on.
        /// </summary>
        private Bitmap PicDraw(Bitmap bmp, int inc, bool ingrid)
        {
            if (inc < this.els.Length && this.els[inc] != null && this.els[inc].et == ElType.Equ)
                this.els[inc].dec.img = this.els[inc].vis.IMG;

            if (bmp != null)
            {
                this.page = new Bitmap(bmp.Width + 6, bmp.Height + 6);
                // The previous Graphics on page is disposed before a new one is made for the fresh
                // bitmap.
                if (this.g != null)
                    this.g.Dispose();
                this.g = Graphics.FromImage(this.page);
                this.g.Clear(Color.White);
                this.g.DrawImage(bmp, 3, 3);

                if (ingrid)
                    this.g.DrawRectangle(Pens.Black, 1, 1, this.page.Width - 3, this.page.Height - 3);

                if (this.markSelected)
                {
                    this.els[inc].select = true;
                    this.g.DrawRectangle(Pens.Gray, 1, 1, this.page.Width - 3, this.page.Height - 3);
                }

                this.els[inc].Image = this.page;
                this.els[inc].Size = this.page.Size;
            }

            this.Sizer();
            return bmp;
        }

        /// <summary>
        /// Recomputes the scroll range from the furthest right and bottom edges of all items. Area
        /// markers count only vertically, because their width follows the view. Unless asterik is
        /// set, the cursor box also counts and one full control size is added as margin, so the
        /// sheet scrolls a screen past its content: content ending at y = 500 in a 400-pixel-high
        /// control gives a vertical maximum of 900, or the canvas height if larger. panel1 takes
        /// the range as its size, and a bar is enabled only when its maximum exceeds its own
        /// length.
        /// </summary>
        private void Sizer()
        {
            Point extent = new Point(0, 0);
            for (int i = 0; i < this.els.Length; i++)
            {
                if (this.els[i] != null)
                {
                    if (this.els[i].Location.X + this.els[i].Width > extent.X && this.els[i].et != ElType.Are)
                        extent.X = this.els[i].Location.X + this.els[i].Width;
                    if (this.els[i].Location.Y + this.els[i].Height > extent.Y)
                        extent.Y = this.els[i].Location.Y + this.els[i].Height;
                }
            }

            if (!this.asterik && this.tpb != null && this.panel1.Controls.Contains(this.tpb))
            {
                if (this.tpb.Location.X + this.tpb.Width > extent.X)
                    extent.X = this.tpb.Location.X + this.tpb.Width;
                if (this.tpb.Location.Y + this.tpb.Height > extent.Y)
                    extent.Y = this.tpb.Location.Y + this.tpb.Height;
            }

            Size margin = new Size(0, 0);
            if (!this.asterik)
                margin = new Size(this.Width, this.Height);

            this.hScrollBar1.Maximum = Math.Max(margin.Width + extent.X, this.canvas.Width);
            this.vScrollBar1.Maximum = Math.Max(margin.Height + extent.Y, this.canvas.Height);
            // A page step of one bar length; the scroll bars also size their thumbs from
            // LargeChange.
            this.hScrollBar1.LargeChange = this.hScrollBar1.Width;
            this.vScrollBar1.LargeChange = this.vScrollBar1.Height;
            this.hScrollBar1.Enabled = this.hScrollBar1.Maximum > this.hScrollBar1.Width;
            this.vScrollBar1.Enabled = this.vScrollBar1.Maximum > this.vScrollBar1.Height;
            this.panel1.Size = new Size(this.hScrollBar1.Maximum, this.vScrollBar1.Maximum);
        }

        /// <summary>
        /// Only resizes item inc to bmp, without padding or frame, and refreshes the scroll range;
        /// bmp is returned unchanged.
        /// </summary>
        private Bitmap PicDrawNew(Bitmap bmp, int inc, bool ingrid)
        {
            if (bmp != null)
                this.els[inc].Size = bmp.Size;

            this.Sizer();
            return bmp;
        }

        /// <summary>
        /// Scrolling moves panel1 the opposite way, so a horizontal value of 90 places the panel at
        /// x = −90. Area markers are then set to x = the horizontal value, which pins them to the
        /// visible left edge while everything else scrolls.
        /// </summary>
        private void ScrollBars_ValueChanged(object sender, EventArgs e)
        {
            this.panel1.Location = new Point(-this.hScrollBar1.Value, -this.vScrollBar1.Value);

            for (int i = 0; i < this.els.Length; i++)
                if (this.els[i] != null && this.els[i].et == ElType.Are)
                    this.els[i].Location = new Point(this.hScrollBar1.Value, this.els[i].Location.Y);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        /// <summary>
        /// Returns the indices of the items inside the area opened by top marker top, or null when
        /// top is not a top marker or no matching bottom exists. An unusable bottom (wrong type,
        /// another top, or above top) is replaced by AreaBottom's answer. For an expanded area the
        /// inner items are those whose Y lies strictly between the markers; for a collapsed one
        /// they are the hidden items sitting at exactly the top marker's Y, where a collapsed area
        /// keeps its content. Each branch counts first, then fills an array of that size, so the
        /// result is empty, not null, when nothing is inside.
        /// </summary>
        protected int[] AreaInner(int top, int bottom)
        {
            if (top < 0 || top >= this.els.Length || this.els[top] == null || this.els[top].et != ElType.Are || !this.els[top].are.top)
                return null;

            if (bottom < 0 || bottom >= this.els.Length || this.els[bottom] == null || this.els[bottom].et != ElType.Are
                || this.els[bottom].are.top || this.els[bottom].Location.Y < this.els[top].Location.Y)
            {
                bottom = this.AreaBottom(top);
                if (bottom < 0)
                    return null;
            }

            int count = 0;
            int[] inner;
            if (!this.els[top].are.collapsed)
            {
                for (int i = 0; i < this.els.Length; i++)
                    if (i != bottom && i != top && this.els[i] != null
                        && this.els[i].Location.Y > this.els[top].Location.Y
                        && this.els[i].Location.Y < this.els[bottom].Location.Y)
                        count++;

                inner = new int[count];
                for (int i = 0, j = 0; i < this.els.Length; i++)
                    if (i != bottom && i != top && this.els[i] != null
                        && this.els[i].Location.Y > this.els[top].Location.Y
                        && this.els[i].Location.Y < this.els[bottom].Location.Y)
                        inner[j++] = i;
            }
            else
            {
                for (int i = 0; i < this.els.Length; i++)
                    if (i != bottom && i != top
                        && this.els[i].Location.Y == this.els[top].Location.Y && !this.els[i].Visible)
                        count++;

                inner = new int[count];
                for (int i = 0, j = 0; i < this.els.Length; i++)
                    if (i != bottom && i != top
                        && this.els[i].Location.Y == this.els[top].Location.Y && !this.els[i].Visible)
                        inner[j++] = i;
            }
            return inner;
        }

        /// <summary>
        /// Finds the bottom marker that closes the area whose top marker is top, or −1. Expanded:
        /// the nearest area marker below top is taken, and the answer is −1 when that marker is
        /// itself a top, so a top at 0 with another top at 45 gives −1, while a bottom at 63 before
        /// the next top at 90 is found. When no area marker lies below, found keeps its initial 0
        /// and 0 is returned. Collapsed: the first bottom marker at the same Y or one pixel lower
        /// is taken, because a collapsed pair sits on one row.
        /// </summary>
        protected int AreaBottom(int top)
        {
            if (top < 0 || top >= this.els.Length || this.els[top] == null || this.els[top].et != ElType.Are || !this.els[top].are.top)
                return -1;

            int nearest = int.MaxValue;
            int found = 0;
            bool missing = true;

            if (!this.els[top].are.collapsed)
            {
                missing = false;
                for (int i = 0; i < this.els.Length; i++)
                {
                    if (i != top && this.els[i] != null && this.els[i].et == ElType.Are
                        && this.els[i].Location.Y > this.els[top].Location.Y
                        && this.els[i].Location.Y < nearest)
                    {
                        missing = this.els[i].are.top;
                        nearest = this.els[i].Location.Y;
                        found = i;
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.els.Length; i++)
                {
                    if (i != top && this.els[i] != null && this.els[i].et == ElType.Are && !this.els[i].are.top
                        && (this.els[i].Location.Y == this.els[top].Location.Y
                            || this.els[i].Location.Y == this.els[top].Location.Y + 1))
                    {
                        missing = false;
                        found = i;
                        break;
                    }
                }
            }

            return missing ? -1 : found;
        }

        /// <summary>
        /// Starts a move: records the reading order so the drop can tell whether evaluation order
        /// changed.
        /// </summary>
        private void PickUp()
        {
            this.orderBeforeDrag = this.Sorter();
            this.IsPickedUp = true;
        }

        /// <summary>
        /// With a button held, a picked-up item is moved, auto-scrolling near the edges, and
        /// otherwise the pointer goes into the item to resize a picture or select inside an
        /// equation or text. With no button held, hovering an equation shows adv: either its
        /// defined values drawn as an expression, or a message when they are too long or cannot be
        /// drawn.
        /// </summary>
        private void picBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.mousedown)
            {
                if (this.IsPickedUp)
                {
                    if (this.asterik)
                        return;

                    Elements element = this.els[this.picNum];

                    // Auto-scroll checks the right, left, bottom and top edges in that order and
                    // acts on at most one per event; each step is 10 pixels and happens only after
                    // a timer1 tick set scrollDue. Right edge: the pointer is past the visible
                    // width left of the vertical bar while the item still ends inside panel1.
                    if (element.Location.X + e.X > this.Width - this.panel1.Location.X - this.vScrollBar1.Width
                        && element.Location.X + element.Width < this.panel1.Width)
                    {
                        this.timer1.Enabled = true;
                        if (this.scrollDue)
                        {
                            this.hScrollBar1.Value += 10;
                            this.scrollDue = false;
                        }
                    }
                    else if (this.panel1.Location.X + element.Location.X < 5
                             && element.Location.X > 0
                             && this.hScrollBar1.Value - 10 >= 0)
                    {
                        this.timer1.Enabled = true;
                        if (this.scrollDue)
                        {
                            this.hScrollBar1.Value -= 10;
                            this.scrollDue = false;
                        }
                    }
                    else if (element.Location.Y + e.Y > this.Height - this.panel1.Location.Y - this.hScrollBar1.Height
                             && element.Location.Y + element.Height < this.panel1.Height)
                    {
                        this.timer1.Enabled = true;
                        if (this.scrollDue)
                        {
                            this.vScrollBar1.Value += 10;
                            this.scrollDue = false;
                        }
                    }
                    else if (this.panel1.Location.Y + element.Location.Y < 5
                             && element.Location.Y > 0
                             && this.vScrollBar1.Value - 10 >= 0)
                    {
                        this.timer1.Enabled = true;
                        if (this.scrollDue)
                        {
                            this.vScrollBar1.Value -= 10;
                            this.scrollDue = false;
                        }
                    }

                    // With both limits at int.MaxValue the upper bounds do not bind in practice,
                    // so only the left and top edges constrain the target. If the move would put
                    // the item at x ≤ 0, no branch assigns target.X and it stays 0: an item at x =
                    // 5 dragged 10 pixels left lands at x = 0.
                    int maxX = int.MaxValue;
                    int maxY = int.MaxValue;
                    Point target = new Point(0, 0);
                    Point shift = element.Location;

                    if (element.Location.X + (e.X - this.xPos) > 0 && element.Location.X < maxX - this.Width)
                        target.X = element.Location.X + (e.X - this.xPos);
                    else if (e.X > this.xPos)
                        target.X = maxX - this.Width;
                    else if (element.Location.X + (e.X - this.xPos) > 0)
                        target.X = element.Location.X + (e.X - this.xPos);

                    if (element.Location.Y + (e.Y - this.yPos) > 0 && element.Location.Y + (e.Y - this.yPos) < maxY - this.Height)
                        target.Y = element.Location.Y + (e.Y - this.yPos);
                    else if (e.Y > this.yPos)
                        target.Y = maxY - this.Height;
                    else if (element.Location.Y + (e.Y - this.yPos) > 0)
                        target.Y = element.Location.Y + (e.Y - this.yPos);

                    // shift is the displacement actually chosen, applied unchanged to the whole
                    // selection below.
                    shift = new Point(target.X - shift.X, target.Y - shift.Y);

                    // Group move: the selection's top-left corner is found, and an axis whose
                    // shift would push that corner below zero is not moved, so the group keeps its
                    // shape. Example: top-left x = 9 and shift.X = −18 gives 9 − 18 < 0, so
                    // shift.X becomes 0 while shift.Y still applies.
                    if (this.els[this.picNum].select)
                    {
                        Point topLeft = this.els[this.picNum].Location;
                        for (int i = 0; i < this.els.Length; i++)
                        {
                            if (this.els[i].select)
                            {
                                if (this.els[i].Location.X < topLeft.X)
                                    topLeft.X = this.els[i].Location.X;
                                if (this.els[i].Location.Y < topLeft.Y)
                                    topLeft.Y = this.els[i].Location.Y;
                            }
                        }

                        if (topLeft.X + shift.X < 0)
                            shift.X = 0;
                        if (topLeft.Y + shift.Y < 0)
                            shift.Y = 0;

                        for (int i = 0; i < this.els.Length; i++)
                            if (this.els[i].select)
                                this.els[i].Location = new Point(this.els[i].Location.X + shift.X, this.els[i].Location.Y + shift.Y);
                    }
                    else
                    {
                        element.Location = target;
                    }
                }
                else if (this.els[this.picNum].et == ElType.Pic)
                {
                    // Not picked up: a picture takes the drag as a resize, and the item is resized
                    // to the new image.
                    this.els[this.picNum].Image = this.els[this.picNum].pic.Drag(e.X, e.Y);
                    this.els[this.picNum].Size = this.els[this.picNum].Image.Size;
                }
                else if (this.els[this.picNum].et == ElType.Equ)
                {
                    // Equations and text receive the pointer minus 3, undoing PicDraw's margin; a
                    // null result means nothing changed, otherwise the new rendering and text
                    // replace the item's.
                    EndVision vision = this.els[this.picNum].vis.Drag(this.els[this.picNum].equation, e.X - 3, e.Y - 3);
                    if (vision != null)
                    {
                        this.PicDraw(vision.bmp, this.picNum, true);
                        this.els[this.picNum].equation = vision.equ;
                    }
                }
                else if (this.els[this.picNum].et == ElType.Txt)
                {
                    EndVision vision = this.els[this.picNum].txt.Drag(this.els[this.picNum].equation, e.X - 3, e.Y - 3);
                    if (vision != null)
                    {
                        this.PicDraw(vision.bmp, this.picNum, true);
                        this.els[this.picNum].equation = vision.equ;
                    }
                }
            }
            else
            {
                // No button held: sender is the hovered item.
                Elements hovered = (Elements)sender;
                if (hovered != null & hovered.et == ElType.Equ)
                {
                    // Hovering the item being edited hides adv.
                    if (this.inPic && hovered == this.els[this.picNum])
                        this.panel1.Controls.Remove(this.adv);

                    // adv is rebuilt only when it is not already on panel1 for this same equation
                    // text, and never for the item being edited; a popup shown for another item is
                    // removed first.
                    if ((!this.panel1.Controls.Contains(this.adv) || hovered.equation != this.adv.error)
                        && (!this.inPic || hovered != this.els[this.picNum]))
                    {
                        if (this.panel1.Controls.Contains(this.adv))
                            this.panel1.Controls.Remove(this.adv);

                        // The panel is built only for an equation with defined values; an answer
                        // of more than 300 entries yields LanguageCanvas[81] instead.
                        if (hovered.dec.values != null && hovered.dec.values.pars.Length > 0)
                        {
                            bool tooLong = false;
                            int count = 0;
                            for (int i = 0; i < hovered.dec.values.pars.Length; i++)
                            {
                                if (hovered.dec.values.pars[i].ans != null)
                                {
                                    if (hovered.dec.values.pars[i].ans.Length > 300)
                                    {
                                        this.adv = new ErrorProvider(LangSelection.LanguageCanvas[81]);
                                        this.adv.error = hovered.equation;
                                        tooLong = true;
                                        break;
                                    }
                                    // count sizes the image list: per parameter its answer
                                    // entries, its variable names when it is a function, plus 2
                                    // for its own head and the arrow. Example: one non-function
                                    // parameter with 4 answer entries gives count = 6, and the
                                    // array of count + 3 = 9 receives the head, the 4 entries, the
                                    // arrow and the three closing items.
                                    count += hovered.dec.values.pars[i].ans.Length
                                        + (hovered.dec.values.pars[i].type == EquType.Function ? hovered.dec.values.pars[i].var.Length : 0)
                                        + 2;
                                }
                            }

                            if (!tooLong)
                            {
                                try
                                {
                                    EquImage[] images = new EquImage[count + 3];
                                    int index = 0;
                                    for (int i = 0; i < hovered.dec.values.pars.Length; i++)
                                    {
                                        Parametr parameter = hovered.dec.values.pars[i];
                                        this.vp.FontHeight = 9;
                                        this.vp.clr = new Color[]
                                        {
                                            SystemColors.WindowText,
                                            SystemColors.HighlightText,
                                            Color.LightGreen,
                                            SystemColors.Highlight
                                        };

                                        if (parameter.type == EquType.Function)
                                            for (int j = 0; j < parameter.var.Length; j++)
                                                images[index++] = new EquImage(parameter.var[j], EquType.Operand, 0);

                                        images[index++] = new EquImage(parameter.equ, parameter.type, parameter.type == EquType.Function ? parameter.var.Length : 0);

                                        for (int j = 0; j < parameter.ans.Length; j++)
                                            images[index++] = new EquImage(parameter.ans[j].equ, parameter.ans[j].num, parameter.ans[j].type, parameter.ans[j].rev);

                                        images[index++] = new EquImage("←", EquType.Operator, 2);
                                    }
                                    // Three closing items follow the parameter groups: the
                                    // parameter count, 1, and LangSelection.Functions[74] taking 2
                                    // + count arguments; the list is handed to OPZAlg and its text
                                    // drawn by vp.Init.
                                    images[index++] = new EquImage((TNumber)(double)hovered.dec.values.pars.Length, EquType.Operand, 0);
                                    images[index++] = new EquImage((TNumber)1.0, EquType.Operand, 0);
                                    images[index++] = new EquImage(LangSelection.Functions[74], EquType.Function, 2 + hovered.dec.values.pars.Length);
                                    this.adv = new ErrorProvider(this.vp.Init(new OPZAlg(images).ToString()).bmp, hovered.equation);
                                }
                                catch
                                {
                                    // Any failure while building or drawing falls back to
                                    // LanguageCanvas[8], tagged with the equation so it is not
                                    // rebuilt on the next move over the same item.
                                    this.adv = new ErrorProvider(LangSelection.LanguageCanvas[8]);
                                    this.adv.error = hovered.equation;
                                }
                            }

                            // The popup sits directly under the hovered item and above the other
                            // controls.
                            this.adv.Location = new Point(hovered.Location.X, hovered.Location.Y + hovered.Height);
                            this.panel1.Controls.Add(this.adv);
                            this.adv.BringToFront();
                        }
                        else if (hovered.equation.IndexOfAny(new char[] { ':', '←' }) > 0)
                        {
                            // Without values, an equation containing ':' or '←' after its first
                            // character still gets LanguageCanvas[8] as its popup.
                            this.adv = new ErrorProvider(LangSelection.LanguageCanvas[8]);
                            this.adv.error = hovered.equation;
                            this.adv.Location = new Point(hovered.Location.X, hovered.Location.Y + hovered.Height);
                            this.panel1.Controls.Add(this.adv);
                            this.adv.BringToFront();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finishes a press on an item in one of three ways: while timer2 is still running, the
        /// selection is snapped, cleared and the press replayed as a fresh one; after a move the
        /// moved items are snapped to the grid; otherwise an in-item edit ends and the item's link
        /// is followed when released over it. Both move paths recalculate when autorecalc_ISO is 1
        /// and the reading order changed. The drag flags and auto-scroll are reset at the end.
        /// </summary>
        private void picBox_MouseUp(object sender, MouseEventArgs e)
        {
            if (this.timer2.Enabled)
            {
                this.timer2.Enabled = false;
                // Snapping rounds to multiples of 9: x = 58 gives 58 / 9 ≈ 6.44, rounded to 6, so
                // 54. Area markers take the horizontal scroll value instead to stay at the view's
                // left edge. Locations are integers, so a half-way tie never occurs.
                for (int i = 0; i < this.els.Length; i++)
                    if (this.els[i].select)
                        this.els[i].Location = new Point(
                            this.els[i].et == ElType.Are ? this.hScrollBar1.Value : 9 * (int)Math.Round(this.els[i].Location.X / 9.0, 0),
                            9 * (int)Math.Round(this.els[i].Location.Y / 9.0, 0));

                // A rectangle at (−9, −9) overlaps no item at a nonnegative position, so this
                // deselects every selected item.
                this.SelectInRectangle(new Point(-9, -9), new Point(-9, -9));
                this.picBox_MouseDown(sender, e);

                if (LangSelection.autorecalc_ISO == 1)
                {
                    int[] order = this.Sorter();
                    // Compares with the order captured by PickUp; the first differing position
                    // triggers a full recalculation and ends the comparison.
                    for (int i = 0; i < this.orderBeforeDrag.Length; i++)
                    {
                        if (order[i] != this.orderBeforeDrag[i])
                        {
                            this.ReCalc(true);
                            break;
                        }
                    }
                }
            }
            else if (this.IsPickedUp)
            {
                if (this.els[this.picNum].select)
                {
                    for (int i = 0; i < this.els.Length; i++)
                    {
                        if (this.els[i].select)
                        {
                            this.els[i].Location = new Point(
                                this.els[i].et == ElType.Are ? this.hScrollBar1.Value : 9 * (int)Math.Round(this.els[i].Location.X / 9.0, 0),
                                9 * (int)Math.Round(this.els[i].Location.Y / 9.0, 0));
                            // PicDraw with a null bitmap only refreshes the scroll range for the
                            // moved item.
                            this.PicDraw(null, i, true);
                        }
                    }
                }
                else
                {
                    this.els[this.picNum].Location = new Point(
                        this.els[this.picNum].et == ElType.Are ? this.hScrollBar1.Value : 9 * (int)Math.Round(this.els[this.picNum].Location.X / 9.0, 0),
                        9 * (int)Math.Round(this.els[this.picNum].Location.Y / 9.0, 0));
                    this.PicDraw(null, this.picNum, true);
                }

                if (LangSelection.autorecalc_ISO == 1)
                {
                    int[] order = this.Sorter();
                    for (int i = 0; i < this.orderBeforeDrag.Length; i++)
                    {
                        if (order[i] != this.orderBeforeDrag[i])
                        {
                            this.ReCalc(true);
                            break;
                        }
                    }
                }
            }
            else
            {
                // A plain click: a picture leaves resize mode, other items refresh the scroll
                // range.
                if (this.els[this.picNum].et == ElType.Pic)
                    this.els[this.picNum].pic.resize = false;
                else
                    this.PicDraw(null, this.picNum, true);

                // A release inside the item's own bounds with a non-empty link opens that book.
                if (e.X <= this.els[this.picNum].Width && e.X >= 0
                    && e.Y <= this.els[this.picNum].Height && e.Y >= 0
                    && this.els[this.picNum].link != string.Empty)
                    this.OpenMathBook(this.els[this.picNum].link);
            }

            this.IsPickedUp = false;
            this.mousedown = false;
            this.timer1.Enabled = false;
        }

        /// <summary>
        /// Replaces the whole sheet with the file at fileName, resolved against localpath when it
        /// is not rooted. A missing file only shows LanguageCanvas[18] with the path and leaves the
        /// sheet as it is.
        /// </summary>
        private void OpenMathBook(string fileName)
        {
            if (!Path.IsPathRooted(fileName))
                fileName = this.localpath + fileName;

            if (!File.Exists(fileName))
            {
                MessageBox.Show(LangSelection.LanguageCanvas[18] + fileName, LangSelection.FTitle);
            }
            else
            {
                // Deletes every item: because PictureDelete compacts els, the index steps back so
                // the same slot is examined again. With three items this deletes at index 0 three
                // times; the last delete leaves a one-slot array holding null, which ends the
                // loop.
                for (int i = 0; i < this.els.Length; i++)
                {
                    if (this.els[i] != null)
                    {
                        this.picNum = i--;
                        this.PictureDelete(false);
                    }
                }

                // Both bars return to 0 before OpenXML loads the file as a whole document (outside
                // true).
                this.hScrollBar1.Value = 0;
                this.vScrollBar1.Value = 0;
                Cursor.Current = Cursors.WaitCursor;
                this.OpenXML(fileName, true);
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Moves every item below from by inc rounded to the grid, except item pn, and only when
        /// the first item is not an empty equation. Integer division rounds toward zero: inc = 9
        /// gives 9 × (14 / 9) = 9, inc = 30 gives 27, inc = −14 gives 9 × (−9 / 9) = −9, and inc =
        /// −3 gives 0. An item stays put if the shift would take it above 0.
        /// </summary>
        public void ToDown(int from, int inc, int pn)
        {
            if (this.els != null && this.els.Length > 0 && this.els[0] != null
                && (this.els[0].equation != "" || this.els[0].et == ElType.Are || this.els[0].et == ElType.Pic))
            {
                int shift = 9 * ((inc + 5) / 9);
                for (int i = 0; i < this.els.Length; i++)
                {
                    if (i != pn && from < this.els[i].Location.Y && this.els[i].Location.Y + shift >= 0)
                        this.els[i].Location = new Point(this.els[i].Location.X, this.els[i].Location.Y + shift);
                }
            }
        }

        /// <summary>
        /// Splits the token list value around the token at local into its two operands, returned as
        /// copies in (left, right) order. Walking back from local − 1, each token adds rev − 1 to a
        /// counter that starts at 1; when it reaches 0, the tokens walked form one complete
        /// operand, the first such run being the right operand and the next the left. Example with
        /// rev values a:0, b:0, +:2, c:0 before ':' at local 4: c brings inner to 0, so inner = 1;
        /// then + raises outer to 2, b lowers it to 1 and a to 0, so outer = 4; right is [c] and
        /// left is [a, b, +].
        /// </summary>
        public static EquFinImage Localize(EquImage[] value, int local)
        {
            int outer = 1;
            int inner = 1;
            bool outerFound = false;
            bool innerFound = false;

            for (int i = local - 1; i >= 0; i--)
            {
                if (!innerFound)
                {
                    inner += value[i].rev - 1;
                    if (inner == 0)
                    {
                        innerFound = true;
                        inner = local - i;
                    }
                }
                else if (!outerFound)
                {
                    outer += value[i].rev - 1;
                    if (outer == 0)
                    {
                        outerFound = true;
                        outer = local - i;
                        break;
                    }
                }
            }

            EquImage[] right = new EquImage[inner];
            EquImage[] left = new EquImage[outer - inner];

            // When either start index would fall before the list, the whole list comes back as the
            // left side with an empty right side.
            if (local - inner < 0 || local - outer < 0)
                return new EquFinImage(new EquArr(value), new EquArr(new EquImage[0]));

            // Each token is copied into a new EquImage, so the operands share no token objects
            // with value.
            for (int i = 0; i < right.Length; i++)
            {
                EquImage source = value[local - inner + i];
                right[i] = new EquImage(source.equ, source.num, source.type, source.rev);
            }
            for (int i = 0; i < left.Length; i++)
            {
                EquImage source = value[local - outer + i];
                left[i] = new EquImage(source.equ, source.num, source.type, source.rev);
            }
            return new EquFinImage(new EquArr(left), new EquArr(right));
        }

        /// <summary>
        /// Collects copies of every definition made by equations that come before item inc in
        /// reading order: higher on the page, or on the same row and further left. Side effect: the
        /// item's equation text is cut at its first '=' or '—', dropping the old result. Earlier
        /// items are pushed in reading order and popped into sources from its end, which restores
        /// reading order, so later definitions follow earlier ones in the returned wizard.
        /// </summary>
        private ParamWizard ParamsAbove(int[] order, int inc)
        {
            this.els[inc].equation = this.els[inc].equation.Split('=', '—')[0];

            System.Collections.Stack previous = new System.Collections.Stack();
            int count = 0;
            for (int i = 0; i < this.els.Length; i++)
            {
                Elements other = this.els[order[i]];
                // Only equations carry definitions; text, pictures and area markers are skipped.
                if (other.et != ElType.Equ)
                    continue;

                bool before = this.els[inc].Location.Y > other.Location.Y
                    || (this.els[inc].Location.Y == other.Location.Y && this.els[inc].Location.X > other.Location.X);

                if (before && other.dec.values != null)
                {
                    previous.Push(order[i]);
                    count += other.dec.values.pars.Length;
                }
            }

            int[] sources = new int[previous.Count];
            for (int i = sources.Length - 1; i >= 0; i--)
                sources[i] = (int)previous.Pop();

            ParamWizard wizard = new ParamWizard(new Parametr[count]);
            int index = 0;
            for (int i = 0; i < sources.Length; i++)
            {
                if (this.els[sources[i]].dec.values != null)
                {
                    Parametr[] pars = this.els[sources[i]].dec.values.pars;
                    for (int j = 0; j < pars.Length; j++)
                        wizard.pars[index++] = new Parametr(pars[j].equ, pars[j].ans, pars[j].var, pars[j].type);
                }
            }
            return wizard;
        }

        /// <summary>
        /// Evaluates item inc and shows its result. value chooses the mode: "=" and "dot" numeric,
        /// "—" and "dota" symbolic; the dot modes make the result itself the item's content, while
        /// the others append it after the operator. Returns false only when a dot-mode evaluation
        /// fails, after deleting that item; otherwise true. ingrid draws the black editing frame;
        /// without it the item is rendered again from its text after the edit.
        /// </summary>
        public bool Calculate(int[] order, string value, int inc, bool ingrid)
        {
            this.panel1.Controls.Remove(this.err);
            ParamWizard parameters = this.ParamsAbove(order, inc);

            string result = "";
            string operation = value;
            if (value == "=" || value == "dot")
                result = this.els[inc].dec.Numeric(this.els[inc].dec.img, parameters);
            else if (value == "—" || value == "dota")
                result = this.els[inc].dec.Symbolic(this.els[inc].dec.img, parameters);
            // The item now matches the definitions above it, which lets Definition and ReCalc skip
            // it.
            this.els[inc].dec.sync = true;

            // Results over 3800 characters go to the shared clipboard and are shown as an error,
            // except for items starting with LangSelection.Functions[1], whose result is spliced
            // into their own text below.
            if (!this.els[inc].equation.StartsWith(LangSelection.Functions[1]) && result.Length > 3800)
            {
                clipboard = result;
                result = "err{" + LangSelection.LanguageCanvas[81] + " " + LangSelection.LanguageCanvas[82] + "}";
            }

            string error = "";
            // The error text is kept for ShowError and the visible result becomes "#".
            if (result.StartsWith("err{"))
            {
                if (value == "dot" || value == "dota")
                {
                    this.PictureDelete(false);
                    return false;
                }
                error = result;
                result = "#";
            }

            EndVision vision = new EndVision(null, string.Empty);
            // For these items the result replaces their last two ';'-separated parts: "F{a;b;c;d}"
            // keeps "F{a;b;" and appends the result, or "0;1}" on error. value is emptied so the
            // Action below appends nothing.
            if (this.els[inc].equation.StartsWith(LangSelection.Functions[1]))
            {
                string[] parts = this.els[inc].equation.Split(';');
                string head = "";
                for (int i = 0; i < parts.Length - 2; i++)
                    head = head + parts[i] + ";";
                this.els[inc].equation = head + (result != "#" ? result : "0;1}");
                value = "";
            }
            else if (value == "dot" || value == "dota")
            {
                // Dot modes: the result is rendered as the item's whole content unless it already
                // shows exactly that, in which case the item only comes to the front.
                if (result != this.els[inc].vis.strng)
                {
                    vision = this.els[inc].vis.Init(result);
                }
                else
                {
                    this.els[inc].equation = this.els[inc].vis.strng;
                    this.els[inc].BringToFront();
                    return true;
                }
            }
            else
            {
                // A negative result is prefixed with '@' after the operator: "=" and "-3" give
                // "=@-3".
                value = operation + (result.StartsWith("-") ? "@" + result : result);
            }

            if (value != "dot" && value != "dota")
            {
                // Nothing is redrawn when the text plus the appended result equals what is already
                // shown; the error, if any, is still displayed.
                if (this.els[inc].equation + value != this.els[inc].vis.strng)
                {
                    vision = this.els[inc].vis.Action(this.els[inc].equation, value);
                    if (!ingrid)
                        vision = this.els[inc].vis.Init(vision.equ);
                }
                else
                {
                    this.els[inc].equation = this.els[inc].vis.strng;
                    this.els[inc].BringToFront();
                    this.ShowError(value, error, inc);
                    return true;
                }
            }

            // markSelected carries an existing selection through the redraw so the gray frame
            // stays.
            if (this.els[inc].select)
                this.markSelected = true;
            this.PicDraw(vision.bmp, inc, ingrid);
            this.edited = true;
            this.markSelected = false;
            this.els[inc].equation = vision.equ;
            this.els[inc].BringToFront();
            this.ShowError(value, error, inc);
            return true;
        }

        /// <summary>
        /// Shows an "err{...}" message only when item inc is the one being edited, stripping the
        /// wrapper: "err{Bad input}" shows "Bad input". It goes under the item, or over it in the
        /// dot modes where the item holds the result itself.
        /// </summary>
        private void ShowError(string value, string forError, int inc)
        {
            if (forError.StartsWith("err{") && this.inPic && this.picNum == inc)
            {
                this.err = new ErrorProvider(forError.Remove(forError.Length - 1, 1).Remove(0, 4));
                this.err.Location = new Point(
                    this.els[inc].Location.X,
                    this.els[inc].Location.Y + (value != "dot" && value != "dota" ? this.els[inc].Height : 0));
                this.panel1.Controls.Add(this.err);
                this.err.Show();
            }
        }

        /// <summary>
        /// Re-renders every selected item and the item being edited at font height size, equations
        /// and text from their current text. The frame left on them is black while editing and gray
        /// otherwise. When no item was affected, size becomes the default for new items instead.
        /// </summary>
        public void SetSize(int size)
        {
            bool changed = false;
            for (int i = 0; i < this.els.Length; i++)
            {
                if (this.els[i] != null && (this.els[i].select || (this.inPic && this.picNum == i)))
                {
                    Bitmap image = new Bitmap(1, 1);
                    if (this.els[i].et == ElType.Equ)
                    {
                        this.els[i].vis.FontHeight = size;
                        image = this.els[i].vis.Init(this.els[i].equation).bmp;
                    }
                    else if (this.els[i].et == ElType.Txt)
                    {
                        this.els[i].txt.FontHeight = size;
                        image = this.els[i].txt.Init(this.els[i].equation).bmp;
                    }

                    this.PicDraw(image, i, true);
                    // The framed page is drawn again after PicDraw, so this frame colour, not
                    // PicDraw's, is what remains on the item.
                    this.page = new Bitmap(image.Width + 6, image.Height + 6);
                    this.g = Graphics.FromImage(this.page);
                    this.g.FillRectangle(new SolidBrush(Color.White), 0, 0, this.page.Width, this.page.Height);
                    this.g.DrawImage(image, 3, 3);
                    if (!this.inPic)
                        this.g.DrawRectangle(new Pen(Color.Gray), 1, 1, this.page.Width - 3, this.page.Height - 3);
                    else
                        this.g.DrawRectangle(new Pen(Color.Black), 1, 1, this.page.Width - 3, this.page.Height - 3);
                    this.els[i].Image = this.page;
                    changed = true;
                }
            }

            if (!changed)
                LangSelection.fontsize_ISO = size;
        }

        /// <summary>
        /// Like SetSize, but sets colour slot slot of each renderer's clr array on the selected or
        /// edited items, re-rendering equations and text from their text and area markers at the
        /// canvas width. A picture is recoloured with a black or gray frame and the method returns
        /// at once, also making the colour the default, so items after it are not visited. When
        /// nothing was affected, the colour only becomes the default.
        /// </summary>
        public void SetColor(Color color, int slot)
        {
            bool changed = false;
            for (int i = 0; i < this.els.Length; i++)
            {
                if (this.els[i] != null && (this.els[i].select || (this.inPic && this.picNum == i)))
                {
                    Bitmap image = new Bitmap(1, 1);
                    if (this.els[i].et == ElType.Equ)
                    {
                        this.els[i].vis.clr[slot] = color;
                        image = this.els[i].vis.Init(this.els[i].equation).bmp;
                    }
                    else if (this.els[i].et == ElType.Txt)
                    {
                        this.els[i].txt.clr[slot] = color;
                        image = this.els[i].txt.Init(this.els[i].equation).bmp;
                    }
                    else if (this.els[i].et == ElType.Are)
                    {
                        this.els[i].are.clr[slot] = color;
                        image = this.els[i].are.Init(this.canvas.Width).bmp;
                    }
                    else if (this.els[i].et == ElType.Pic)
                    {
                        this.els[i].pic.clr[slot] = color;
                        this.els[i].Image = this.els[i].pic.Init(this.inPic ? Color.Black : Color.Gray).bmp;
                        this.Sizer();
                        LangSelection.clr[slot] = color;
                        return;
                    }

                    this.PicDraw(image, i, true);
                    this.page = new Bitmap(image.Width + 6, image.Height + 6);
                    this.g = Graphics.FromImage(this.page);
                    this.g.FillRectangle(new SolidBrush(Color.White), 0, 0, this.page.Width, this.page.Height);
                    this.g.DrawImage(image, 3, 3);
                    if (!this.inPic)
                        this.g.DrawRectangle(new Pen(Color.Gray), 1, 1, this.page.Width - 3, this.page.Height - 3);
                    else
                        this.g.DrawRectangle(new Pen(Color.Black), 1, 1, this.page.Width - 3, this.page.Height - 3);
                    this.els[i].Image = this.page;
                    changed = true;
                }
            }

            if (!changed)
                LangSelection.clr[slot] = color;
        }

        /// <summary>
        /// Rebuilds definitions in reading order and returns the position in order of the first one
        /// it had to recompute. An equation ending in ':' or '←' is split by Localize into its two
        /// sides and stored through ParamAdd with everything defined above it; one containing '←'
        /// elsewhere is evaluated with NumericEI; any other equation is marked out of step with no
        /// values. Unless full is set, definitions still in step are skipped until the first that
        /// is not; from there on all later ones are rebuilt, since they may use it. With full,
        /// first stays els.Length − 1.
        /// </summary>
        private int Definition(int[] order, int last, bool full)
        {
            int first = this.els.Length - 1;
            bool changed = full;

            // The walk stops at the first null slot in reading order.
            for (int i = 0; i < this.els.Length && this.els[order[i]] != null; i++)
            {
                Elements element = this.els[order[i]];
                if (element.et != ElType.Equ)
                    continue;

                // The last token decides whether the equation is a definition.
                string lastSymbol = element.dec.img[element.dec.img.Length - 1].equ;
                if (lastSymbol == ":" || lastSymbol == "←")
                {
                    if (!changed)
                    {
                        if (element.dec.sync)
                            continue;
                        changed = true;
                        first = i;
                    }

                    EquFinImage parts = Localize(element.dec.img, element.dec.img.Length - 1);
                    element.dec.param = this.ParamsAbove(order, order[i]);
                    element.dec.values = null;
                    element.dec.ParamAdd(new OPZAlg[] { new OPZAlg(parts.fin1[0].ea), new OPZAlg(parts.fin2[0].ea) }, false);
                    element.dec.sync = true;
                }
                else if (element.equation.IndexOf('←') >= 0)
                {
                    if (!changed)
                    {
                        if (element.dec.sync)
                            continue;
                        changed = true;
                        first = i;
                    }

                    element.dec.values = null;
                    element.dec.NumericEI(element.dec.img, this.ParamsAbove(order, order[i]));
                    element.dec.sync = true;
                }
                else
                {
                    element.dec.sync = false;
                    element.dec.values = null;
                }
            }
            return first;
        }

        /// <summary>
        /// Re-evaluates equations in reading order after Definition has refreshed the definitions.
        /// Text, pictures and area markers are skipped, and unless full is set so are equations
        /// still in step that come before Definition's first changed position. An equation with
        /// exactly one '=' or starting with Functions[1] is recomputed numerically, one with
        /// exactly one '—' symbolically; only the item being edited keeps its editing frame.
        /// Afterwards the cursor box comes to the front and any hover popup is removed, since its
        /// values may be out of date.
        /// </summary>
        public void ReCalc(bool full)
        {
            Cursor.Current = Cursors.WaitCursor;
            int[] order = this.Sorter();
            int first = this.Definition(order, this.els.Length - 1, full);

            for (int i = 0; i < this.els.Length; i++)
            {
                int index = order[i];
                if (this.els[index] == null
                    || this.els[index].et == ElType.Txt
                    || this.els[index].et == ElType.Are
                    || this.els[index].et == ElType.Pic
                    || (this.els[index].et == ElType.Equ && this.els[index].dec.sync && !full && i < first))
                    continue;

                if (this.els[index].equation.Split('=').Length == 2 || this.els[index].equation.StartsWith(LangSelection.Functions[1]))
                {
                    this.Calculate(order, "=", index, this.inPic && index == this.picNum);
                    this.canvas.Refresh();
                }
                else if (this.els[index].equation.Split('—').Length == 2)
                {
                    this.Calculate(order, "—", index, this.inPic && index == this.picNum);
                    this.canvas.Refresh();
                }
            }

            if (this.panel1.Controls.Contains(this.tpb))
                this.tpb.BringToFront();
            if (this.panel1.Controls.Contains(this.adv))
                this.panel1.Controls.Remove(this.adv);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Dispatches one command or typed symbol. Book navigation works even when asterik is set,
        /// COPY is the only other command accepted then, and any exception in the rest is caught at
        /// the end. Upper-case commands create items (text, picture, bitmap file, area), paste,
        /// select, move the cursor, delete, copy or derive a new equation; anything else is typed
        /// into the text or equation being edited, or starts a new equation at the cursor.
        /// </summary>
        public void Insert(string value)
        {
            if (value == "MB")
            {
                this.OpenMathBook("book\\contents.sm");
                return;
            }
            if (value == "MBH")
            {
                this.OpenMathBook(this.homeFile);
                return;
            }
            if (value == "MBB")
            {
                this.OpenMathBook(this.backFile);
                return;
            }

            if (this.asterik && value != "COPY")
                return;

            try
            {
                if (value == "")
                    return;
                // The typed argument separator is stored as ';' in equation text.
                if (value == fun.ToString())
                    value = ";";

                this.panel1.Controls.Remove(this.err);

                // "=_" and "=/" evaluate with the fraction setting forced off or on, then restore
                // the previous setting; the nested call catches its own exceptions, so the restore
                // runs.
                if (value == "=_" || value == "=/")
                {
                    FractionType fraction = LangSelection.fraction_ISO;
                    LangSelection.fraction_ISO = value == "=_" ? FractionType.None : FractionType.Fraction;
                    this.Insert("=");
                    LangSelection.fraction_ISO = fraction;
                    return;
                }

                // A new empty text item opens at the cursor; value becomes empty so the typing
                // branch below draws it through InsertManager("").
                if (value == "INSERTTEXT")
                {
                    this.ElementsAdd(X, Y, ElType.Txt, string.Empty, false);
                    this.edited = true;
                    value = "";
                }

                // A new picture starts from pic.Init(100, 100, true) and is sized to that image
                // directly, without PicDraw's margin.
                if (value == "INSERTPICTURE")
                {
                    this.ElementsAdd(X, Y, ElType.Pic, string.Empty, false);
                    this.els[this.picNum].Image = this.els[this.picNum].pic.Init(100, 100, true).bmp;
                    this.els[this.picNum].Size = this.els[this.picNum].Image.Size;
                    this.els[this.picNum].BringToFront();
                    this.Sizer();
                    this.edited = true;
                    return;
                }

                // Loads a .bmp chosen by the user into a new picture item; a load failure shows
                // the exception message, and a cancelled dialog does nothing.
                if (value == "INSERTPICB")
                {
                    OpenFileDialog dialog = new OpenFileDialog();
                    dialog.Filter = "Bitmap files|*.bmp";
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        try
                        {
                            this.ElementsAdd(X, Y, ElType.Pic, string.Empty, false);
                            this.els[this.picNum].Image = this.els[this.picNum].pic.Browse(dialog.FileName).bmp;
                            this.els[this.picNum].Size = this.els[this.picNum].Image.Size;
                            this.els[this.picNum].BringToFront();
                            this.Sizer();
                            this.edited = true;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                    return;
                }

                // Creates an area as two markers at the view's left edge: a top at the cursor row
                // and a bottom 63 pixels (seven grid rows) lower, each drawn 6 pixels narrower
                // than the canvas so the padding fits, both selected, and editing is left. A
                // previous selection is cleared first so only the new pair is selected.
                if (value == "INSERTAREA")
                {
                    if (this.IsSelected())
                        this.SelectInRectangle(new Point(-9, -9), new Point(-9, -9));

                    this.ElementsAdd(this.hScrollBar1.Value, Y, ElType.Are, string.Empty, false);
                    this.els[this.picNum].are.top = true;
                    EndVision area = this.els[this.picNum].are.Init(this.canvas.Width - 6);
                    this.PicDraw(area.bmp, this.picNum, false);
                    this.SelectElement(this.picNum);
                    this.els[this.picNum].BringToFront();

                    this.ElementsAdd(this.hScrollBar1.Value, Y + 63, ElType.Are, string.Empty, false);
                    this.els[this.picNum].are.top = false;
                    area = this.els[this.picNum].are.Init(this.canvas.Width - 6);
                    this.PicDraw(area.bmp, this.picNum, false);
                    this.SelectElement(this.picNum);
                    this.els[this.picNum].BringToFront();

                    this.inPic = false;
                    this.edited = true;
                    return;
                }

                // PASTE reloads the internal clipboard file when clipboard holds its path, nothing
                // is being edited and OpenXML succeeds. Otherwise clipboard is treated as text
                // under 3800 characters: text without spaces, or containing = + - * /, is tried as
                // an equation (':=' becomes ':'), falling back to a text item if that call throws;
                // other text becomes a text item. Text that fits neither shows LanguageCanvas[75]
                // with at most 100 characters of it.
                if (value == "PASTE")
                {
                    string text = clipboard;
                    if (text == null)
                        return;

                    if (this.inPic || text == "" || LangSelection.path + tempFile != text || !this.OpenXML(LangSelection.path + tempFile, false))
                    {
                        if (text.Length < 3800)
                        {
                            if (text.Split(' ').Length == 1 || text.IndexOfAny(new char[] { '=', '+', '-', '*', '/' }) > -1)
                            {
                                if (!this.inPic)
                                    this.ElementsAdd(X, Y, ElType.Equ, string.Empty, false);

                                if (this.els[this.picNum].et == ElType.Equ)
                                {
                                    try
                                    {
                                        this.Insert(text.Trim().Replace(":=", ":"));
                                        this.edited = true;
                                        return;
                                    }
                                    catch
                                    {
                                        this.PictureDelete(true);
                                    }
                                }
                            }

                            if (!this.inPic)
                                this.ElementsAdd(X, Y, ElType.Txt, string.Empty, false);

                            if (this.els[this.picNum].et == ElType.Txt)
                            {
                                this.Insert(text);
                                this.edited = true;
                                return;
                            }
                        }

                        // Longer text is cut to 97 characters plus "...", and LanguageCanvas[81]
                        // is added when the text reached 3800 characters.
                        MessageBox.Show(
                            LangSelection.LanguageCanvas[75] + "\n\""
                            + (text.Length < 100 ? text : text.Substring(0, 97) + "...")
                            + "\". "
                            + (text.Length >= 3800 ? LangSelection.LanguageCanvas[81] : ""),
                            LangSelection.FTitle);
                    }

                    // After pasting onto the sheet rather than into an item, definitions may have
                    // changed, so autorecalc runs a partial recalculation.
                    if (!this.inPic && LangSelection.autorecalc_ISO == 1)
                        this.ReCalc(false);
                    return;
                }

                if (value == "TAB" || value == "\t")
                    return;

                // SELECTALL selects every item overlapping the panel when nothing is edited, or
                // the whole text inside an edited equation; other edited types ignore it.
                if (value == "SELECTALL")
                {
                    if (!this.inPic)
                    {
                        this.SelectInRectangle(new Point(0, 0), new Point(this.panel1.Size.Width, this.panel1.Size.Height));
                    }
                    else if (this.els[this.picNum].et == ElType.Equ)
                    {
                        this.els[this.picNum].vis.sel = new int[] { 0, this.els[this.picNum].vis.equation.Length - 1 };
                        EndVision vision = this.els[this.picNum].vis.Action(this.els[this.picNum].equation, "");
                        this.PicDraw(vision.bmp, this.picNum, true);
                    }
                    return;
                }

                // Backslash and '[' are shorthand for the "sqr(" and "el(" prefixes.
                if (value == "\\")
                    value = "sqr(";
                else if (value == "[")
                    value = "el(";

                if (value == "RECALC")
                {
                    this.ReCalc(true);
                }
                else if (this.inPic && value == " " && this.els[this.picNum] != null && this.els[this.picNum].et == ElType.Equ)
                {
                    // A space typed into an equation of one symbol turns it into a text item
                    // holding that symbol and the space; spaces in longer equations are ignored.
                    if (this.els[this.picNum].vis.equation.Length == 1)
                    {
                        string text = this.els[this.picNum].vis.strng;
                        this.PictureDelete(false);
                        this.Insert("INSERTTEXT");
                        this.Insert(text + " ");
                        this.edited = true;
                    }
                }
                else if (value == "\r" && (!this.inPic || (this.els[this.picNum] != null && this.els[this.picNum].et == ElType.Equ)))
                {
                    // Enter on the sheet opens a grid row: items at or below the cursor row move
                    // down 9 and the cursor follows. Inside an equation it moves the cursor just
                    // under that item, 5 pixels below its bottom before snapping.
                    if (!this.inPic)
                    {
                        this.ToDown(this.tpb.Location.Y - 1, 9, -1);
                        this.panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, this.tpb.Location.X, this.tpb.Location.Y + 9, 0));
                    }
                    else
                    {
                        this.panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1,
                            this.els[this.picNum].Location.X,
                            this.els[this.picNum].Location.Y + this.els[this.picNum].Height + 5, 0));
                    }
                }
                else if ((value == "BACK" || value == "DELETE" || value == "COPY" || value == "CUT") && !this.inPic)
                {
                    // BACK always proceeds; the other three need a valid current item.
                    if (value == "BACK" || (this.els.Length > 0 && this.picNum >= 0 && this.picNum < this.els.Length && this.els[this.picNum] != null))
                    {
                        bool selected = this.IsSelected();
                        Point cursor = new Point(X, Y);

                        // COPY and CUT save only the selection, relative to its top-left corner,
                        // and publish the file path through clipboard; nothing is copied when
                        // nothing is selected.
                        if ((value == "COPY" || value == "CUT") && selected && this.SaveToXML(LangSelection.path + tempFile, false))
                            clipboard = LangSelection.path + tempFile;

                        // Deletes every selected item. A collapsed area is first opened into the
                        // selection: its hidden inner items and bottom marker are selected and
                        // both markers retyped as equations, so they are deleted as ordinary
                        // items, and the scan restarts from index 0. Each delete steps the index
                        // back because PictureDelete compacts els. selected is reused to note
                        // whether a deleted equation held definitions, which decides the
                        // recalculation below.
                        if ((value == "BACK" || value == "DELETE" || value == "CUT") && selected)
                        {
                            selected = false;
                            for (int i = 0; i < this.els.Length; i++)
                            {
                                if (this.els[i] == null || !this.els[i].select)
                                    continue;

                                if (this.els[i].et == ElType.Are && this.els[i].are.collapsed)
                                {
                                    int bottom = this.AreaBottom(i);
                                    if (bottom < 0)
                                        return;
                                    int[] inner = this.AreaInner(i, bottom);
                                    for (int j = 0; j < inner.Length; j++)
                                        this.els[inner[j]].select = true;
                                    this.els[i].et = ElType.Equ;
                                    this.els[bottom].select = true;
                                    this.els[bottom].et = ElType.Equ;
                                    i = -1;
                                }
                                else
                                {
                                    if (!selected && this.els[i].et == ElType.Equ && this.els[i].dec != null && this.els[i].dec.values != null && this.els[i].dec.values.pars.Length > 0)
                                        selected = true;
                                    this.picNum = i;
                                    this.PictureDelete(false);
                                    i--;
                                    this.edited = true;
                                }
                            }
                            // PictureDelete overwrote X and Y, so the cursor position saved before
                            // the loop is restored.
                            X = cursor.X;
                            Y = cursor.Y;
                            // With a null bitmap PicDraw only refreshes the scroll range.
                            this.PicDraw(null, 0, false);
                        }
                        else if (value == "BACK")
                        {
                            this.ToDown(this.tpb.Location.Y - 1, -14, -1);
                            this.panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, this.tpb.Location.X, this.tpb.Location.Y - 9, 0));
                        }

                        if (selected && value != "COPY" && LangSelection.autorecalc_ISO == 1)
                            this.ReCalc(true);
                    }
                }
                else if (value == "LEFT" && !this.inPic)
                {
                    // Arrow keys move the cursor one 9-pixel grid step through a synthetic press.
                    this.panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, this.tpb.Location.X - 9, this.tpb.Location.Y, 0));
                }
                else if (value == "RIGHT" && !this.inPic)
                {
                    this.panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, this.tpb.Location.X + 9, this.tpb.Location.Y, 0));
                }
                else if (value == "UP" && !this.inPic)
                {
                    this.panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, this.tpb.Location.X, this.tpb.Location.Y - 9, 0));
                }
                else if (value == "DOWN" && !this.inPic)
                {
                    this.panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, this.tpb.Location.X, this.tpb.Location.Y + 9, 0));
                }
                else if (value == "INVERT" || value == "EXPAND" || value == "DET" || value == "DIFF" || value == "CALCULATE" || value == "SOLVE")
                {
                    // These commands derive a new equation from the part selected inside the
                    // edited equation (DotChoice) and place it under the source. DIFF and SOLVE
                    // accept only a one-symbol choice and show LanguageCanvas[83] otherwise;
                    // without an edited equation or a choice, LanguageCanvas[77] is shown.
                    bool done = false;
                    if (!this.inPic || this.els[this.picNum].et != ElType.Equ)
                    {
                        done = false;
                    }
                    else if (this.els[this.picNum] != null)
                    {
                        string choice = this.els[this.picNum].vis.DotChoice();
                        string equation = this.els[this.picNum].equation;

                        if (value == "DIFF" || value == "SOLVE")
                        {
                            Visual check = new Visual();
                            check.Init(choice);
                            if (check.equation.Length > 1)
                            {
                                MessageBox.Show(LangSelection.LanguageCanvas[83], LangSelection.FTitle);
                                return;
                            }
                        }

                        if (choice != null && choice != "")
                        {
                            int source = this.picNum;
                            string command = value.ToLower();
                            // The new item goes below the source by its height plus 5, rounded
                            // down to the grid: a height of 30 gives 9 × (35 / 9) = 27.
                            this.ElementsAdd(
                                this.els[this.picNum].Location.X,
                                this.els[this.picNum].Location.Y + 9 * ((this.els[this.picNum].Height + 5) / 9),
                                ElType.Equ, string.Empty, false);

                            EndVision vision;
                            // Item text: for DIFF and SOLVE the lower-case command wraps the
                            // source's left side (before '=' or ':') and the choice, as
                            // "solve{lhs;choice}"; CALCULATE uses the choice as it is; the others
                            // wrap it as "command{choice}".
                            if (value == "DIFF" || value == "SOLVE")
                                vision = this.els[this.picNum].vis.Action(this.els[this.picNum].equation,
                                    command + "{" + equation.Split('=', ':')[0] + ";" + choice + "}");
                            else if (value == "CALCULATE")
                                vision = this.els[this.picNum].vis.Action(this.els[this.picNum].equation, choice);
                            else
                                vision = this.els[this.picNum].vis.Action(this.els[this.picNum].equation, command + "{" + choice + "}");

                            this.PicDraw(vision.bmp, this.picNum, true);
                            this.els[this.picNum].equation = vision.equ;
                            this.els[this.picNum].BringToFront();

                            int[] order = this.Sorter();
                            Cursor.Current = Cursors.WaitCursor;
                            this.Definition(order, this.picNum, false);
                            // INVERT, DET and CALCULATE take the numeric dot mode, DIFF, EXPAND
                            // and SOLVE the symbolic one. On success the items below the source
                            // move down by the new item's height, except the new item itself; on
                            // failure Calculate has already deleted it.
                            string mode = (value == "INVERT" || value == "DET" || value == "CALCULATE") ? "dot" : "dota";
                            if (this.Calculate(order, mode, this.picNum, false))
                                this.ToDown(this.els[source].Location.Y, this.els[this.picNum].Height, this.picNum);
                            Cursor.Current = Cursors.Default;

                            // Editing returns to the source item; inPic is still true from
                            // ElementsAdd.
                            this.els[this.picNum].SendToBack();
                            this.picNum = source;
                            if (this.err != null)
                                this.err.BringToFront();
                            this.edited = true;
                            done = true;
                        }
                    }

                    if (!done)
                    {
                        MessageBox.Show(LangSelection.LanguageCanvas[77], LangSelection.FTitle);
                        return;
                    }
                }
                else
                {
                    // Keys for an edited text item go to its InsertManager after clearing any
                    // selection and hiding the cursor box.
                    if (this.inPic && this.els[this.picNum] != null && this.els[this.picNum].et == ElType.Txt)
                    {
                        if (this.IsSelected())
                            this.SelectInRectangle(new Point(-9, -9), new Point(-9, -9));
                        if (this.panel1.Controls.Contains(this.tpb))
                            this.panel1.Controls.Remove(this.tpb);

                        EndVision vision = this.els[this.picNum].txt.InsertManager(value);
                        this.PicDraw(vision.bmp, this.picNum, true);
                        this.els[this.picNum].equation = vision.equ;
                        this.els[this.picNum].BringToFront();
                        this.edited = true;
                        return;
                    }

                    // Edited area markers and pictures take no keys.
                    if (this.inPic && this.els[this.picNum] != null && this.els[this.picNum].et == ElType.Are)
                        return;
                    if (this.inPic && this.els[this.picNum] != null && this.els[this.picNum].et == ElType.Pic)
                        return;

                    // A new equation is started only for keys other than "=", "—" and space; while
                    // an item is edited, every key but space reaches it.
                    if ((this.inPic || (value != "=" && value != "—")) && value != " ")
                    {
                        // IsSelected moves picNum to the first selected item, so picNum is saved
                        // and restored around the clearing.
                        int current = this.picNum;
                        if (this.IsSelected())
                            this.SelectInRectangle(new Point(-9, -9), new Point(-9, -9));
                        this.picNum = current;

                        if (this.panel1.Controls.Contains(this.tpb))
                            this.panel1.Controls.Remove(this.tpb);
                        if (!this.inPic)
                            this.ElementsAdd(X, Y, ElType.Equ, string.Empty, false);

                        if (value == "=" || value == "—")
                        {
                            if (this.els[this.picNum].equation != "")
                            {
                                int[] order = this.Sorter();
                                Cursor.Current = Cursors.WaitCursor;
                                // Definitions are rebuilt fully when autorecalc is off, since
                                // nothing else keeps them current then, and only from the first
                                // out-of-step one when it is on; the result is drawn with the
                                // editing frame.
                                this.Definition(order, this.picNum, LangSelection.autorecalc_ISO != 1);
                                this.Calculate(order, value, this.picNum, true);
                                Cursor.Current = Cursors.Default;
                                if (this.err != null)
                                    this.err.BringToFront();
                            }
                        }
                        else
                        {
                            // A real edit puts the equation out of step and drops the old result:
                            // typing ':', or a vis.watch[0] position at or past the left side's
                            // length, removes the result, while an edit within the left side keeps
                            // the operator with "#" as placeholder. Example: "x+1=5" edited inside
                            // "x+1" becomes "x+1=#".
                            if (value != "COPY" && value != "LEFT" && value != "RIGHT" && value != "UP" && value != "DOWN")
                            {
                                this.els[this.picNum].dec.sync = false;
                                string leftSide = this.els[this.picNum].equation.Split('=', '—')[0];

                                if (value == ":" || this.els[this.picNum].vis.watch[0] >= leftSide.Length)
                                    this.els[this.picNum].equation = leftSide;
                                else if (this.els[this.picNum].equation.IndexOf('=') > -1)
                                    this.els[this.picNum].equation = this.els[this.picNum].equation.Split('=')[0] + "=#";
                                else if (this.els[this.picNum].equation.IndexOf('—') > -1)
                                    this.els[this.picNum].equation = this.els[this.picNum].equation.Split('—')[0] + "—#";
                            }

                            EndVision vision = this.els[this.picNum].vis.Action(this.els[this.picNum].equation, value);
                            // An edit that leaves only "#" deletes the item and returns the cursor
                            // to its place.
                            if (vision.equ == "#")
                            {
                                this.PictureDelete(true);
                            }
                            else
                            {
                                this.PicDraw(vision.bmp, this.picNum, true);
                                this.els[this.picNum].equation = vision.equ;
                                this.els[this.picNum].BringToFront();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure saves the whole sheet to error.sm under LangSelection.path, reports
                // the message with that path, and deletes the current item.
                string errorFile = LangSelection.path + "error.sm";
                this.SaveToXML(errorFile, true);
                MessageBox.Show(
                    LangSelection.LanguageCanvas[9] + ex.Message + " " + LangSelection.LanguageCanvas[10] + errorFile,
                    LangSelection.FTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1);
                this.PictureDelete(true);
            }
        }

        /// <summary>
        /// Ends editing or selection on item value by rendering it again without a frame; nothing
        /// happens unless it is selected or being edited. An empty text item is deleted instead,
        /// and a picture is rendered again and leaves resize mode. For a top area marker the inner
        /// items and the bottom marker are unselected too; unselectingArea makes the nested calls
        /// on the markers skip this step, so the recursion ends.
        /// </summary>
        private void UnSel(int value)
        {
            if (value < 0 || this.els[value] == null)
                return;

            if (!this.els[value].select && (value != this.picNum || !this.inPic))
                return;

            Bitmap image = new Bitmap(1, 1);
            if (this.els[value].et == ElType.Equ)
            {
                image = this.els[value].vis.Init(this.els[value].equation).bmp;
            }
            else if (this.els[value].et == ElType.Pic)
            {
                this.els[value].Image = this.els[value].pic.Init(Color.White).bmp;
                this.els[value].select = false;
                this.els[value].pic.resize = false;
                this.els[value].Size = this.els[value].Image.Size;
                this.Sizer();
                return;
            }
            else if (this.els[value].et == ElType.Txt)
            {
                if (this.els[value].equation != "")
                {
                    image = this.els[value].txt.Init(this.els[value].equation).bmp;
                }
                else
                {
                    this.PictureDelete(false);
                    return;
                }
            }
            else if (this.els[value].et == ElType.Are)
            {
                if (this.els[value].are.top && !this.unselectingArea)
                {
                    int bottom = this.AreaBottom(value);
                    if (bottom < 0)
                        return;
                    int[] inner = this.AreaInner(value, bottom);
                    if (inner == null)
                        return;
                    for (int i = 0; i < inner.Length; i++)
                        this.UnSel(inner[i]);
                    this.unselectingArea = true;
                    this.UnSel(value);
                    this.UnSel(bottom);
                    this.unselectingArea = false;
                }
                image = this.els[value].are.Init(this.canvas.Width - 6).bmp;
            }

            // The plain page keeps PicDraw's 3-pixel margin but draws no frame.
            this.page = new Bitmap(image.Width + 6, image.Height + 6);
            this.g = Graphics.FromImage(this.page);
            this.g.FillRectangle(new SolidBrush(Color.White), 0, 0, this.page.Width, this.page.Height);
            this.g.DrawImage(image, 3, 3);
            this.els[value].Image = this.page;
            this.els[value].select = false;
        }

        /// <summary>
        /// Marks item i selected by drawing a gray frame over a copy of its current image, at the
        /// inset PicDraw uses; DeselectElement paints the same rectangle white.
        /// </summary>
        private void SelectElement(int i)
        {
            this.page = new Bitmap(this.els[i].Width, this.els[i].Height);
            this.g = Graphics.FromImage(this.page);
            this.g.DrawImage(this.els[i].Image, 0, 0);
            this.g.DrawRectangle(new Pen(Color.Gray), 1, 1, this.page.Width - 3, this.page.Height - 3);
            this.els[i].select = true;
            this.els[i].Image = this.page;
        }

        /// <summary>
        /// Returns whether any item is selected and, as a side effect, points picNum at the first
        /// selected one.
        /// </summary>
        private bool IsSelected()
        {
            for (int i = 0; i < this.els.Length; i++)
            {
                if (this.els[i] != null && this.els[i].select)
                {
                    this.picNum = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Makes the selection exactly the visible items overlapping the rectangle pt1–pt2, with
        /// strict edges: a point rectangle (p, p) selects the items whose interior contains p, and
        /// (−9, −9) selects none. A collapsed area is selected or deselected as a whole, markers
        /// plus hidden inner items. If a collapsed area has no matching bottom, the method returns
        /// at once and later items keep their state.
        /// </summary>
        private void SelectInRectangle(Point pt1, Point pt2)
        {
            for (int i = 0; i < this.els.Length; i++)
            {
                if (this.els[i] == null)
                    continue;

                bool inside = this.els[i].Location.X + this.els[i].Width > pt1.X
                    && this.els[i].Location.Y + this.els[i].Height > pt1.Y
                    && this.els[i].Location.X < pt2.X
                    && this.els[i].Location.Y < pt2.Y;

                if (inside)
                {
                    // Collapsed content is hidden, so it is selected through its area rather than
                    // by position.
                    if (this.els[i].et == ElType.Are && this.els[i].are.collapsed)
                    {
                        int bottom = this.AreaBottom(i);
                        if (bottom < 0)
                            return;
                        int[] inner = this.AreaInner(i, bottom);
                        if (inner == null)
                            return;
                        this.SelectElement(i);
                        this.SelectElement(bottom);
                        for (int j = 0; j < inner.Length; j++)
                            this.SelectElement(inner[j]);
                    }
                    else if (!this.els[i].select && this.els[i].Visible)
                    {
                        this.SelectElement(i);
                    }
                }
                else if (this.els[i].select)
                {
                    if (this.els[i].et == ElType.Are && this.els[i].are.collapsed)
                    {
                        int bottom = this.AreaBottom(i);
                        if (bottom < 0)
                            return;
                        int[] inner = this.AreaInner(i, bottom);
                        if (inner == null)
                            return;
                        this.DeselectElement(i);
                        this.DeselectElement(bottom);
                        for (int j = 0; j < inner.Length; j++)
                            this.DeselectElement(inner[j]);
                    }
                    else if (this.els[i].Visible)
                    {
                        this.DeselectElement(i);
                    }
                }
            }
        }

        private void DeselectElement(int i)
        {
            this.page = new Bitmap(this.els[i].Width, this.els[i].Height);
            this.g = Graphics.FromImage(this.page);
            this.g.DrawImage(this.els[i].Image, 0, 0);
            this.g.DrawRectangle(new Pen(Color.White), 1, 1, this.page.Width - 3, this.page.Height - 3);
            this.els[i].select = false;
            this.els[i].Image = this.page;
        }

        /// <summary>
        /// A press on the sheet ends any edit, moves the cursor box to the nearest grid point and,
        /// for a real press, starts a rubber-band selection. Other methods call it with a null
        /// sender just to move the cursor; such calls skip focus, the rubber band and the selection
        /// update. Example: a press at (50, 50) gives 46 / 9 ≈ 5.1, rounded to 5, so the box sits
        /// at (45, 45) with its cross through (49, 49).
        /// </summary>
        private void panel1_MouseDown(object sender, MouseEventArgs e)
        {
            // a press on the sheet gives it the keys, though Mono keeps a palette shown last active
            if (sender != null)
                this.FindForm().Focus();
            // Only left and right buttons count, and negative coordinates from synthetic calls are
            // ignored.
            if ((e.Button != MouseButtons.Left && e.Button != MouseButtons.Right) || e.X < 0 || e.Y < 0)
                return;

            bool wasEditing = false;
            // Leaving an edited item, or a current area marker, returns it to its plain rendering
            // first; wasEditing remembers this for the recalculation below.
            if (this.inPic || (this.picNum >= 0 && this.els[this.picNum] != null && this.els[this.picNum].et == ElType.Are))
            {
                this.UnSel(this.picNum);
                wasEditing = true;
            }

            this.panel1.Controls.Remove(this.err);

            // The 9 × 9 cross is redrawn each time: a white square with red lines through its
            // centre at 4.
            this.page = new Bitmap(9, 9);
            this.g = Graphics.FromImage(this.page);
            Pen pen = new Pen(Color.Red);
            Brush background = new SolidBrush(Color.White);
            this.g.FillRectangle(background, 0, 0, 9, 9);
            this.g.DrawLine(pen, 0, 4, 9, 4);
            this.g.DrawLine(pen, 4, 0, 4, 9);

            this.tpb.Size = new Size(9, 9);
            X = 9 * (int)Math.Round((e.X - 4) / 9.0, 0);
            Y = 9 * (int)Math.Round((e.Y - 4) / 9.0, 0);
            this.tpb.Location = new Point(X, Y);
            this.tpb.Image = this.page;
            if (!this.panel1.Controls.Contains(this.tpb))
                this.panel1.Controls.Add(this.tpb);
            this.tpb.BringToFront();

            this.inPic = false;
            this.PicDraw(null, this.picNum, true);

            // Leaving an equation that is out of step triggers a partial recalculation when
            // autorecalc is on.
            if (wasEditing && LangSelection.autorecalc_ISO == 1 && this.els[this.picNum] != null
                && this.els[this.picNum].et == ElType.Equ && !this.els[this.picNum].dec.sync)
                this.ReCalc(false);

            this.timer1.Enabled = true;

            // pnt is the rubber band's start at the cross centre; the four pbGrid boxes start
            // empty and on top, and a point selection picks the item under the press, if any.
            if (sender != null)
            {
                this.pnt.X = X + 4;
                this.pnt.Y = Y + 4;
                this.pressed = true;
                for (int i = 0; i < 4; i++)
                    this.panel1.Controls.Add(this.pbGrid[i]);
                for (int i = 0; i < 4; i++)
                    this.pbGrid[i].Size = new Size(0, 0);
                for (int i = 0; i < 4; i++)
                    this.pbGrid[i].BringToFront();
                this.SelectInRectangle(new Point(e.X, e.Y), new Point(e.X, e.Y));
            }
        }

        /// <summary>
        /// Creates one loaded item at (x, y) from its stored text and draws it without the editing
        /// frame. When outside is false, markSelected makes the new item selected with a gray
        /// frame, so pasted items arrive selected.
        /// </summary>
        public void OnlyFileOpener(string value, int x, int y, ElType elt, string link, bool bold, bool outside)
        {
            this.ElementsAdd(x, y, elt, link, bold);
            EndVision vision = this.els[this.picNum].Init(value);
            this.els[this.picNum].equation = vision.equ;
            this.markSelected = !outside;
            this.PicDraw(vision.bmp, this.picNum, false);
            this.markSelected = false;
        }

        /// <summary>
        /// Writes items as an XML Page of Element nodes in reading order and returns false on an
        /// empty name or any exception. With outside true every item is written at its absolute
        /// position; otherwise only the selection, relative to its top-left corner, as COPY and CUT
        /// need. Only the empty Page is written when picNum does not point at an item.
        /// </summary>
        public bool SaveToXML(string fileName, bool outside)
        {
            if (fileName == "")
                return false;

            Cursor.Current = Cursors.WaitCursor;
            XmlTextWriter writer = null;
            try
            {
                writer = new XmlTextWriter(fileName, Encoding.UTF8);
                writer.Formatting = Formatting.None;
                writer.WriteStartDocument(true);
                writer.WriteProcessingInstruction("application",
                    "progid=\"" + LangSelection.FTitle + "\" version=\"" + LangSelection.FVersion + "\"");
                writer.WriteStartElement("Page");

                Point origin = new Point(0, 0);
                if (this.els.Length > 0 && this.picNum >= 0 && this.picNum < this.els.Length && this.els[this.picNum] != null)
                {
                    // The top-left of the selection, starting from the current item: items at (18,
                    // 27) and (9, 45) give an origin of (9, 27).
                    origin = this.els[this.picNum].Location;
                    if (!outside)
                    {
                        for (int i = 0; i < this.els.Length; i++)
                        {
                            if (this.els[i].select)
                            {
                                if (this.els[i].Location.X < origin.X)
                                    origin.X = this.els[i].Location.X;
                                if (this.els[i].Location.Y < origin.Y)
                                    origin.Y = this.els[i].Location.Y;
                            }
                        }
                    }
                    else
                    {
                        origin = new Point(0, 0);
                    }

                    int[] order = this.Sorter();
                    bool inArea = false;
                    for (int p = 0; p < this.els.Length; p++)
                    {
                        Elements element = this.els[order[p]];
                        // Everything between a top area marker and its bottom is forced into a
                        // copy, so copying a top marker brings the content up to its bottom.
                        if (inArea && !outside)
                            element.select = true;
                        if (!outside && !element.select)
                            continue;

                        Point alter;
                        switch (element.et)
                        {
                            case ElType.Equ:
                                writer.WriteStartElement("Element");
                                writer.WriteAttributeString("Type", "Equ");
                                writer.WriteElementString("String", element.equation);
                                writer.WriteElementString("X", Convert.ToString(element.Location.X - origin.X));
                                writer.WriteElementString("Y", Convert.ToString(element.Location.Y - origin.Y));
                                alter = element.aloc;
                                if (alter.X != -1 && alter.Y != -1)
                                {
                                    writer.WriteElementString("AlterX", Convert.ToString(alter.X - origin.X));
                                    writer.WriteElementString("AlterY", Convert.ToString(alter.Y));
                                }
                                writer.WriteElementString("FontSize", element.vis.FontHeight.ToString());
                                writer.WriteElementString("CLR0", element.vis.clr[0].ToArgb().ToString());
                                writer.WriteElementString("CLR2", element.vis.clr[2].ToArgb().ToString());
                                writer.WriteEndElement();
                                break;

                            case ElType.Pic:
                                writer.WriteStartElement("Element");
                                writer.WriteAttributeString("Type", "Pic");
                                writer.WriteStartElement("value");
                                // The stored picture drops PicDraw's 3-pixel margin: drawing at
                                // (−3, −3) into a bitmap 6 pixels smaller keeps only the inner
                                // image.
                                Bitmap picture = new Bitmap(element.Image.Width - 6, element.Image.Height - 6);
                                Graphics pictureGraphics = Graphics.FromImage(picture);
                                pictureGraphics.DrawImage(element.Image, -3, -3);
                                byte[] data = BitmapSaver.SaveBitmapToBytes(picture);
                                writer.WriteBinHex(data, 0, data.Length);
                                writer.WriteEndElement();
                                writer.WriteElementString("X", Convert.ToString(element.Location.X - origin.X));
                                writer.WriteElementString("Y", Convert.ToString(element.Location.Y - origin.Y));
                                alter = element.aloc;
                                if (alter.X != -1 && alter.Y != -1)
                                {
                                    writer.WriteElementString("AlterX", Convert.ToString(alter.X - origin.X));
                                    writer.WriteElementString("AlterY", Convert.ToString(alter.Y));
                                }
                                writer.WriteElementString("CLR0", element.pic.clr[0].ToArgb().ToString());
                                writer.WriteElementString("CLR2", element.pic.clr[2].ToArgb().ToString());
                                writer.WriteEndElement();
                                break;

                            case ElType.Txt:
                                writer.WriteStartElement("Element");
                                writer.WriteAttributeString("Type", "Txt");
                                writer.WriteElementString("String", element.equation);
                                if (element.txt.bold)
                                    writer.WriteElementString("b", element.txt.bold.ToString());
                                if (element.link != string.Empty)
                                    writer.WriteElementString("a", element.link);
                                writer.WriteElementString("X", Convert.ToString(element.Location.X - origin.X));
                                writer.WriteElementString("Y", Convert.ToString(element.Location.Y - origin.Y));
                                alter = element.aloc;
                                if (alter.X != -1 && alter.Y != -1)
                                {
                                    writer.WriteElementString("AlterX", Convert.ToString(alter.X - origin.X));
                                    writer.WriteElementString("AlterY", Convert.ToString(alter.Y));
                                }
                                writer.WriteElementString("FontSize", element.txt.FontHeight.ToString());
                                writer.WriteElementString("CLR0", element.txt.clr[0].ToArgb().ToString());
                                writer.WriteElementString("CLR2", element.txt.clr[2].ToArgb().ToString());
                                writer.WriteEndElement();
                                break;

                            // A top marker opens an Element that stays open, so the items up to
                            // the next bottom marker are written nested inside it and that bottom
                            // marker closes it. A bottom marker met outside an area is written as
                            // a standalone "hr" element.
                            case ElType.Are:
                                if (element.are.top)
                                {
                                    writer.WriteStartElement("Element");
                                    writer.WriteAttributeString("Type", "Are");
                                    writer.WriteElementString("Collapse", element.are.collapsed.ToString());
                                    writer.WriteElementString("CLR0", element.are.clr[0].ToArgb().ToString());
                                    writer.WriteElementString("CLR2", element.are.clr[2].ToArgb().ToString());
                                    int bottom = this.AreaBottom(order[p]);
                                    // A collapsed area stores its collapsed height and the number
                                    // of hidden inner items; an expanded one stores the bottom
                                    // marker's distance below the top.
                                    if (element.are.collapsed)
                                    {
                                        writer.WriteElementString("BottomY", Convert.ToString(element.are.collapsedHeight));
                                        writer.WriteElementString("Quantity", this.AreaInner(order[p], bottom).Length.ToString());
                                    }
                                    else
                                    {
                                        for (int v = 0; v < order.Length; v++)
                                        {
                                            if (bottom == order[v])
                                            {
                                                writer.WriteElementString("BottomY", Convert.ToString(this.els[order[v]].Location.Y - element.Location.Y));
                                                break;
                                            }
                                        }
                                    }
                                    writer.WriteElementString("Y", Convert.ToString(element.Location.Y - origin.Y));
                                    inArea = true;
                                }
                                else if (inArea)
                                {
                                    writer.WriteEndElement();
                                    inArea = false;
                                }
                                else
                                {
                                    writer.WriteStartElement("Element");
                                    writer.WriteAttributeString("Type", "Are");
                                    writer.WriteElementString("hr", "true");
                                    writer.WriteElementString("CLR0", element.are.clr[0].ToArgb().ToString());
                                    writer.WriteElementString("CLR2", element.are.clr[2].ToArgb().ToString());
                                    writer.WriteElementString("Y", Convert.ToString(element.Location.Y - origin.Y));
                                    writer.WriteEndElement();
                                }
                                break;
                        }
                    }
                }

                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch
            {
                // On failure the partly written file is flushed and closed before returning false.
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
                Cursor.Current = Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// Reads a plain-text sheet and adds its equation and text items at offsets from the cursor
        /// box. Each record carries a font size and colours that OnlyFileOpener takes from the
        /// LangSelection defaults, so the defaults are overwritten per record and restored at the
        /// end. When outside is set, a synthetic press at (1, 1) first puts the cursor at (0, 0),
        /// since (1 − 4) / 9 rounds to 0, and a full recalculation follows when autorecalc is on. A
        /// non-numeric field throws out of the method.
        /// </summary>
        private bool OpenCanvas(string fileName, bool outside)
        {
            string content = File.ReadAllText(fileName);
            int fontSize = LangSelection.fontsize_ISO;
            Color[] colors = LangSelection.clr;
            this.hScrollBar1.Refresh();
            this.vScrollBar1.Refresh();

            if (outside)
                this.panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));

            if ((outside && Convert.ToInt16(content.Substring(2, 2)) >= 35) || !outside)
            {
                foreach (string record in content.Split('\u0003'))
                {
                    string[] fields = record.Split('\u0016');
                    if (fields.Length != 9)
                        continue;

                    if (fields[0] == "equ")
                    {
                        // Three older function prefixes are rewritten to the current entries of
                        // LangSelection.Functions before the text is parsed.
                        fields[1] = fields[1]
                            .Replace("dif{", LangSelection.Functions[0] + "{")
                            .Replace("Tr{", LangSelection.Functions[30] + "{")
                            .Replace("simplify{", LangSelection.Functions[2] + "{");
                        LangSelection.fontsize_ISO = Convert.ToInt16(fields[4]);
                        // This format keeps slots 1 and 3 of the current defaults and takes slots
                        // 0 and 2 from the record.
                        LangSelection.clr = new Color[]
                        {
                            Color.FromArgb(Convert.ToInt32(fields[5])),
                            LangSelection.clr[1],
                            Color.FromArgb(Convert.ToInt32(fields[7])),
                            LangSelection.clr[3]
                        };
                        this.OnlyFileOpener(fields[1], Convert.ToInt16(fields[2]) + this.tpb.Location.X, Convert.ToInt16(fields[3]) + this.tpb.Location.Y, ElType.Equ, string.Empty, false, outside);
                        this.canvas.Refresh();
                    }
                    else if (fields[0] == "txt")
                    {
                        LangSelection.fontsize_ISO = Convert.ToInt16(fields[4]);
                        LangSelection.clr = new Color[]
                        {
                            Color.FromArgb(Convert.ToInt32(fields[5])),
                            LangSelection.clr[1],
                            Color.FromArgb(Convert.ToInt32(fields[7])),
                            LangSelection.clr[3]
                        };
                        this.OnlyFileOpener(fields[1], Convert.ToInt16(fields[2]) + this.tpb.Location.X, Convert.ToInt16(fields[3]) + this.tpb.Location.Y, ElType.Txt, string.Empty, false, outside);
                        this.canvas.Refresh();
                    }
                }
            }
            else
            {
                string[] lines = content.Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    string[] fields = lines[i].Split('\t');
                    if (fields.Length == 9)
                    {
                        if (fields[0] == "equ")
                        {
                            LangSelection.fontsize_ISO = Convert.ToInt16(fields[4]);
                            LangSelection.clr = new Color[]
                            {
                                Color.FromArgb(Convert.ToInt32(fields[5])),
                                Color.FromArgb(Convert.ToInt32(fields[6])),
                                Color.FromArgb(Convert.ToInt32(fields[7])),
                                Color.FromArgb(Convert.ToInt32(fields[8]))
                            };
                            this.OnlyFileOpener(fields[1], Convert.ToInt16(fields[2]) + this.tpb.Location.X, Convert.ToInt16(fields[3]) + this.tpb.Location.Y, ElType.Equ, string.Empty, false, outside);
                            this.canvas.Refresh();
                        }
                        else if (fields[0] == "txt")
                        {
                            LangSelection.fontsize_ISO = Convert.ToInt16(fields[4]);
                            LangSelection.clr = new Color[]
                            {
                                Color.FromArgb(Convert.ToInt32(fields[5])),
                                Color.FromArgb(Convert.ToInt32(fields[6])),
                                Color.FromArgb(Convert.ToInt32(fields[7])),
                                Color.FromArgb(Convert.ToInt32(fields[8]))
                            };
                            this.OnlyFileOpener(fields[1], Convert.ToInt16(fields[2]) + this.tpb.Location.X, Convert.ToInt16(fields[3]) + this.tpb.Location.Y, ElType.Txt, string.Empty, false, outside);
                            this.canvas.Refresh();
                        }
                    }
                    else
                    {
                        fields = lines[i].Split(' ');
                        if (fields.Length == 9 && fields[0] == "equ")
                        {
                            LangSelection.fontsize_ISO = Convert.ToInt16(fields[4]);
                            LangSelection.clr = new Color[]
                            {
                                Color.FromArgb(Convert.ToInt32(fields[5])),
                                Color.FromArgb(Convert.ToInt32(fields[6])),
                                Color.FromArgb(Convert.ToInt32(fields[7])),
                                Color.FromArgb(Convert.ToInt32(fields[8]))
                            };
                            this.OnlyFileOpener(fields[1], Convert.ToInt16(fields[2]) + this.tpb.Location.X, Convert.ToInt16(fields[3]) + this.tpb.Location.Y, ElType.Equ, string.Empty, false, outside);
                            this.canvas.Refresh();
                        }
                    }
                }
            }

            this.Sizer();
            this.tpb.BringToFront();
            this.inPic = false;
            LangSelection.fontsize_ISO = fontSize;
            LangSelection.clr = colors;
            if (outside && LangSelection.autorecalc_ISO == 1)
                this.ReCalc(true);
            return true;
        }

        /// <summary>
        /// Formats an ARGB value as an HTML colour, dropping alpha: opaque red, 0xFFFF0000, gives
        /// "#ff0000".
        /// </summary>
        private string HtmlColor(int answer)
        {
            Color color = Color.FromArgb(answer);
            return "#" + color.R.ToString("x2") + color.G.ToString("x2") + color.B.ToString("x2");
        }

        /// <summary>
        /// Returns the indices of els in reading order: top to bottom, then left to right within a
        /// row. On a shared row a top area marker moves ahead of its neighbours and a bottom marker
        /// behind them, so an area's content sorts between its markers. The sort makes one pass of
        /// adjacent swaps per item. Every slot of els must be non-null, since each one's Location
        /// is read.
        /// </summary>
        private int[] Sorter()
        {
            int[] order = new int[this.els.Length];
            for (int i = 0; i < order.Length; i++)
                order[i] = i;

            for (int pass = 0; pass < order.Length; pass++)
            {
                for (int k = 1; k < order.Length; k++)
                {
                    Elements current = this.els[order[k]];
                    Elements previous = this.els[order[k - 1]];
                    bool sameRow = current.Location.Y == previous.Location.Y;

                    bool earlier = current.Location.Y < previous.Location.Y || (sameRow && current.Location.X < previous.Location.X);
                    bool previousIsBottom = sameRow && previous.et == ElType.Are && !previous.are.top;
                    bool currentIsBottom = sameRow && current.et == ElType.Are && !current.are.top;
                    bool currentIsTop = sameRow && current.et == ElType.Are && current.are.top;
                    bool previousIsTop = sameRow && previous.et == ElType.Are && previous.are.top;

                    // Example: an equation at (18, 90) just before a bottom marker at (0, 90) is
                    // not swapped although the marker is further left, because currentIsBottom
                    // holds.
                    if ((earlier && !currentIsBottom && !previousIsTop) || previousIsBottom || currentIsTop)
                    {
                        int swap = order[k - 1];
                        order[k - 1] = order[k];
                        order[k] = swap;
                    }
                }
            }
            return order;
        }

        /// <summary>
        /// Exports the visible items to a chosen .htm file as absolutely positioned divs in reading
        /// order. Equations and pictures are saved as bitmaps in a folder named after the file
        /// beside it; text becomes a font element with its size, colours and line breaks. Hidden
        /// items, such as collapsed area content, are skipped, and area markers are not written.
        /// Errors are reported with LanguageCanvas[78].
        /// </summary>
        public void ExportHTML()
        {
            FileStream stream = null;
            StreamWriter writer = null;
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "HTML files|*.htm";

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    stream = File.Open(dialog.FileName, FileMode.Create, FileAccess.Write);
                    writer = new StreamWriter(stream);

                    if (stream != null)
                    {
                        // The page name drops the last four characters (the extension) and the
                        // image folder sits beside the file: C:\docs\page.htm gives name "page"
                        // and a folder named page inside C:\docs.
                        string[] pathParts = dialog.FileName.Split('\\', '/');
                        string lastPart = pathParts[pathParts.Length - 1];
                        string name = lastPart.Remove(lastPart.Length - 4, 4);
                        string folder = dialog.FileName.Remove(dialog.FileName.Length - (4 + name.Length), 4 + name.Length) + "\\" + name + "\\";
                        Directory.CreateDirectory(folder);

                        writer.WriteLine(
                            "<html><head><title>" + name
                            + "</title><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"><meta name=Generator content=\""
                            + LangSelection.FTitle
                            + "\"><meta name=ProgID content=\""
                            + LangSelection.FTitle
                            + "\"></head><body>");

                        int[] order = this.Sorter();
                        for (int q = 0; q < order.Length; q++)
                        {
                            Elements element = this.els[order[q]];
                            if (!element.Visible)
                                continue;

                            if (element.et == ElType.Equ)
                            {
                                // Image names use the position in reading order, so page_3.bmp is
                                // the fourth item in that order; the alt text carries the equation
                                // HTML-encoded.
                                string imageName = name + "_" + q.ToString() + ".bmp";
                                BitmapSaver.SaveBitmapToFile(element.Image, folder + imageName);
                                writer.WriteLine(
                                    "<div style=\"position:absolute;left:" + element.Location.X
                                    + ";top:" + element.Location.Y
                                    + "\"><img src=\"" + name + "\\" + imageName
                                    + "\" width=\"" + element.Image.Width.ToString()
                                    + "\" height=\"" + element.Image.Height.ToString()
                                    + "\" alt=\"" + System.Net.WebUtility.HtmlEncode(element.equation)
                                    + "\"></div>");
                            }
                            else if (element.et == ElType.Pic)
                            {
                                string imageName = name + "_" + q.ToString() + ".bmp";
                                BitmapSaver.SaveBitmapToFile(element.Image, folder + imageName);
                                writer.WriteLine(
                                    "<div style=\"position:absolute;left:" + element.Location.X
                                    + ";top:" + element.Location.Y
                                    + "\"><img src=\"" + name + "\\" + imageName
                                    + "\" width=\"" + element.Image.Width.ToString()
                                    + "\" height=\"" + element.Image.Height.ToString()
                                    + "\"></div>");
                            }
                            else if (element.et == ElType.Txt)
                            {
                                // Text is HTML-encoded first, then each carriage return becomes a
                                // line break.
                                writer.WriteLine(
                                    "<div style=\"position:absolute;left:" + element.Location.X
                                    + ";top:" + element.Location.Y
                                    + ";width:" + element.Width
                                    + "\"><font face=\"Courier New,Courier,mono\" style=\"font-size:" + element.txt.FontHeight
                                    + "pt;background-color:" + this.HtmlColor(element.txt.clr[2].ToArgb())
                                    + ";font-family:\"Courier New\",Courier,mono;\" color=\"" + this.HtmlColor(element.txt.clr[0].ToArgb())
                                    + "\">" + System.Net.WebUtility.HtmlEncode(element.equation).Replace("\r", " <BR>")
                                    + "</font></div>");
                            }
                        }

                        writer.WriteLine("</body></html>");
                        writer.Flush();
                        stream.Close();
                    }
                }
                catch (Exception ex)
                {
                    if (writer != null)
                        writer.Flush();
                    if (stream != null)
                        stream.Close();
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show(LangSelection.LanguageCanvas[78] + " " + ex.Message);
                }
            }
            Cursor.Current = Cursors.Default;
        }
    }
}
