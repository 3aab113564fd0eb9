/*
 * Shows a borderless, topmost popup with a paged grid of image thumbnails and raises Selected when
 * the user picks a cell with the mouse or the keyboard. Init loads the entries, either by scanning
 * the folder under ImagePath or by reading the serialized Images.db beside it. It then sizes the
 * form from the cell dimensions, lays out the footer areas and renders the current page into a
 * cached bitmap. Painting combines that bitmap with the cell picked by _nCoordX/_nCoordY, which
 * mouse moves and arrow keys update. Images keeps every entry, including ones flagged IsDelete.
 * DrawImages keeps the visible subset that paging and cell indexing read, and the add and delete
 * menu actions rebuild it, save Images.db and redraw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using Framework.Utility;

namespace Framework.UI.WinForm.Controls.RTF
{
    public class ImagePopup : Form
    {
        /// <summary>
        /// Cached drawing of the grid lines, the border and the current page's images.
        /// DrawBackImage rebuilds it after each page or list change and disposes the old one first.
        /// </summary>
        protected Bitmap _Bitmap;
        /// <summary>
        /// Pixel size each image is drawn at inside its cell.
        /// </summary>
        protected int _imageWidth;
        protected int _imageHeight;
        /// <summary>
        /// Bitmap size is the cell count times the cell size plus one pixel, so the right and
        /// bottom border lines fit. For example, 8 columns of 30 pixels give 241.
        /// </summary>
        protected int _nBitmapWidth;
        protected int _nBitmapHeight;
        /// <summary>
        /// Column and row of the highlighted cell within the current page. -1 in either one means
        /// no cell is highlighted, which painting and key handling both check.
        /// </summary>
        protected int _nCoordX = -1;
        protected int _nCoordY = -1;
        /// <summary>
        /// Cell size is the image size plus the spacing, and the spacing is split half before and
        /// half after the image.
        /// </summary>
        protected int _nItemWidth;
        protected int _nItemHeight;
        protected int _nRows;
        protected int _nColumns;
        protected int _nHSpace;
        protected int _nVSpace;
        /// <summary>
        /// Set by a left press over the grid so painting draws the highlighted image one pixel
        /// lower and to the right. Cleared by a left release over the grid.
        /// </summary>
        protected bool _bIsMouseDown;
        public Color BackgroundColor = Color.FromArgb(255, 255, 255);
        public Color BackgroundOverColor = Color.FromArgb(241, 238, 231);
        public Color HLinesColor = Color.FromArgb(222, 222, 222);
        public Color VLinesColor = Color.FromArgb(165, 182, 222);
        public Color BorderColor = Color.FromArgb(0, 16, 123);
        /// <summary>
        /// Every known entry, including ones flagged IsDelete. This list is what gets written to
        /// Images.db.
        /// </summary>
        private List<ImageEntity> _images = new List<ImageEntity>();
        /// <summary>
        /// The entries not flagged IsDelete. Every page and cell index is an offset into this list,
        /// never into Images.
        /// </summary>
        private List<ImageEntity> _drawImages = new List<ImageEntity>();
        /// <summary>
        /// True while a message box or file dialog owned by the popup is open, so OnDeactivate does
        /// not hide the popup when that dialog takes focus.
        /// </summary>
        private bool IsShowDialog;
        /// <summary>
        /// Zero-based current page. UpdatePageCount keeps it within 0..PageCount-1 and sets it to 0
        /// when there are no pages.
        /// </summary>
        private int PageIndex;
        private int PageCount;
        /// <summary>
        /// Cells per page, which is columns times rows.
        /// </summary>
        private int PageImageCount;
        /// <summary>
        /// Absolute index into DrawImages, last computed by a mouse move, Enter/Space or a mouse
        /// release. The context menu's Delete action reads it.
        /// </summary>
        private int imageIndex;
        protected int offset = 5;
        /// <summary>
        /// Folder relative to the startup path. It is joined to each new file name by plain string
        /// concatenation, so whether it ends with a separator decides if it acts as a folder or as
        /// a name prefix.
        /// </summary>
        private string _customImagePath = "";
        /// <summary>
        /// Relative to Application.StartupPath. It names the scanned folder, and when concatenated
        /// with "Images.db" it names the cache file.
        /// </summary>
        private string _imagePath = "";
        /// <summary>
        /// Centers footer text both horizontally and vertically inside its rectangle.
        /// </summary>
        private readonly StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        public event SelectFaceHnadler Selected;
        /// <summary>
        /// Preview box sized in Init to about three cells. Mouse moves place it against the left or
        /// right edge of the form.
        /// </summary>
        private PictureBox Demo;
        private System.ComponentModel.IContainer components;
        public bool EnableDragDrop = false;
        private ContextMenuStrip ImageMenu;
        private ToolStripMenuItem DeleteItem;
        private ToolStripMenuItem AddItem;
        private bool _CanManage;
        private RectangleF _FaceRect;
        private Rectangle _ClientRect;
        private RectangleF _Rect;
        private RectangleF _PageInfoRect;
        private RectangleF _MemoRect;
        private RectangleF _PageUpRect;
        private RectangleF _PageDownRect;
        /// <summary>
        /// Replaced wholesale by Init. Add and delete change the entries in place and rebuild
        /// DrawImages from it.
        /// </summary>
        public List<ImageEntity> Images
        {
            get { return _images; }
            set { _images = value; }
        }

        public List<ImageEntity> DrawImages
        {
            get { return _drawImages; }
            set { _drawImages = value; }
        }

        public string CustomImagePath
        {
            get { return _customImagePath; }
            set { _customImagePath = value; }
        }
        /// <summary>
        /// 是否可执行删除指令
        /// </summary>
        public bool CanManage
        {
            // When true, a right click over the grid opens the add/delete menu, and the footer
            // shows the hint text and the page numbers. The paging links are drawn either way.
            get
            {
                return _CanManage;
            }
            set
            {
                _CanManage = value;
            }
        }

        /// <summary>
        /// 表情包所在区域
        /// </summary>
        private RectangleF FaceRect
        {
            // Init sets this to the whole bitmap area at the origin. The cached grid and the hover
            // overlay are drawn into it.
            get
            {
                return _FaceRect;
            }
            set
            {
                _FaceRect = value;
            }
        }
        /// <summary>
        /// 客户区
        /// </summary>
        private Rectangle ClientRect
        {
            // Form size minus one pixel each way, because DrawRectangle's outline reaches one
            // pixel past its width and height.
            get
            {
                return _ClientRect;
            }
            set
            {
                _ClientRect = value;
            }
        }
        /// <summary>
        /// 表情包网格线绘制区域
        /// </summary>
        private RectangleF Rect
        {
            // Grid area inset one pixel from the bitmap. Mouse handlers use it to decide whether
            // the pointer is over the cells.
            get
            {
                return _Rect;
            }
            set
            {
                _Rect = value;
            }
        }
        /// <summary>
        /// 当前页码所在区域
        /// </summary>
        private RectangleF PageInfoRect
        {
            // Like the other footer rectangles, Init places it 3 pixels below the grid and sizes
            // it from measured text.
            get
            {
                return _PageInfoRect;
            }
            set
            {
                _PageInfoRect = value;
            }
        }
        /// <summary>
        /// 提示文本所在区域
        /// </summary>
        private RectangleF MemoRect
        {
            get
            {
                return _MemoRect;
            }
            set
            {
                _MemoRect = value;
            }
        }
        /// <summary>
        /// 上一页所在区域
        /// </summary>
        private RectangleF PageUpRect
        {
            get
            {
                return _PageUpRect;
            }
            set
            {
                _PageUpRect = value;
            }
        }
        /// <summary>
        /// 下一页所在区域
        /// </summary>
        private RectangleF PageDownRect
        {
            get
            {
                return _PageDownRect;
            }
            set
            {
                _PageDownRect = value;
            }
        }
        /// <summary>
        /// 鼠标滑过的颜色
        /// </summary>
        private Color HoveColor { get; set; }

        /// <summary>
        /// Read by Init and by every save, so it has to be set before Init runs.
        /// </summary>
        public string ImagePath
        {
            get
            {
                return _imagePath;
            }
            set
            {
                _imagePath = value;
            }
        }

        /// <summary>
        /// When false, hovering never makes the preview box visible.
        /// </summary>
        public bool ShowDemo { get; set; }
        /// <summary>
        /// Recomputed on every mouse move from the paging link rectangles. Painting uses them to
        /// color the links.
        /// </summary>
        private bool HoveUp { get; set; }
        private bool HoveDown { get; set; }
        public bool IsCustomImage { get; set; }

        /// <summary>
        /// Showing and then hiding the form while it is minimized creates its window handle without
        /// leaving it on screen. The state is then set back to Normal for later Show calls.
        /// </summary>
        public ImagePopup()
        {
            InitializeComponent();
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            MaximizeBox = false;
            MinimizeBox = false;
            ControlBox = false;
            WindowState = FormWindowState.Minimized;
            Show();
            Hide();
            WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Returns false in design mode or when any exception escapes loading and layout, and true
        /// otherwise. With 24x24 images, 6-pixel spacing, 8 columns and 4 rows, cells are 30x30,
        /// the bitmap is 241x121, and the form is 241x141 including a 20-pixel footer.
        /// </summary>
        public bool Init(int imageWidth, int imageHeight, int nHSpace, int nVSpace, int nColumns, int nRows)
        {
            if (DesignMode) return false;
            try
            {
                // Both lists are cleared first, so calling Init again reloads from scratch.
                Images.Clear();
                DrawImages.Clear();
                try
                {
                    // With no cache, every file in the folder becomes an entry unless ImageEntity
                    // leaves its Image null. The new list is then written to the cache, and a
                    // failed write is only traced.
                    if (!File.Exists(Path.Combine(Application.StartupPath, ImagePath + "Images.db")))
                    {
                        foreach (var f in Directory.GetFiles(Path.Combine(Application.StartupPath, ImagePath)))
                        {
                            ImageEntity img = new ImageEntity(f);
                            if (img.Image != null)
                            {
                                Images.Add(img);
                            }
                        }
                        try
                        {
                            Tools.BinarySerializer<List<ImageEntity>>(Images, Path.Combine(Application.StartupPath, ImagePath + "Images.db"));
                        }
                        catch (Exception exp)
                        {
                            System.Diagnostics.Trace.WriteLine(exp);
                        }
                    }
                    else
                    {
                        // With a cache, entries whose file no longer exists are flagged IsDelete.
                        // Errors while checking are ignored.
                        Images = Tools.BinaryDeserialize<List<ImageEntity>>(Path.Combine(Application.StartupPath, ImagePath + "Images.db"));
                        try
                        {
                            foreach (ImageEntity entity in Images)
                            {
                                if (!File.Exists(entity.FullName)) entity.IsDelete = true;
                            }
                        }
                        catch
                        {
                        }

                        // Every flagged entry, whether flagged just above or by an earlier Delete,
                        // has its file removed from disk. Failures are ignored.
                        foreach (ImageEntity entity in Images.FindAll(item => item.IsDelete))
                        {
                            try
                            {
                                File.Delete(entity.FullName);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch
                {
                    // Any load failure leaves an empty list, so the grid shows no images.
                    Images = new List<ImageEntity>();
                }
                // Images is rebuilt as a separate list of the same unflagged entries. Flagged
                // entries therefore drop out of both lists and out of the next Images.db write.
                DrawImages = Images.FindAll(item => !item.IsDelete);
                Images = DrawImages.FindAll(item => !item.IsDelete);
                // The preview is three image widths less 10 pixels. For example, 24-pixel images
                // give 62.
                Demo.Width = imageWidth * 3 - 10;
                Demo.Height = imageHeight * 3 - 10;
                _nColumns = nColumns;
                _nRows = nRows;
                _nHSpace = nHSpace;
                _nVSpace = nVSpace;
                _imageWidth = imageWidth;
                _imageHeight = imageHeight;
                _nItemWidth = imageWidth + nHSpace;
                _nItemHeight = imageHeight + nVSpace;
                _nBitmapWidth = _nColumns * _nItemWidth + 1;
                _nBitmapHeight = _nRows * _nItemHeight + 1;
                Width = _nBitmapWidth;
                Height = _nBitmapHeight + 20;
                // This graphics object only measures the footer strings. The page label is
                // measured as PageCount over PageCount, so its box fits the current count.
                var g = CreateGraphics();
                //当前页
                PageIndex = 0;
                //每页数量
                PageImageCount = _nColumns * _nRows;
                //总页数
                UpdatePageCount();
                //客户区在窗体中的位置
                ClientRect = new Rectangle(0, 0, Width - 1, Height - 1);
                //表情包内容在窗体中的位置
                FaceRect = new RectangleF(0, 0, _nBitmapWidth, _nBitmapHeight);
                //表情包网格线绘制区域
                Rect = new RectangleF(1, 1, _nBitmapWidth - 2, _nBitmapHeight - 2);
                //上一页文本字符串宽度
                var SizeUp = g.MeasureString("上一页", Font);
                //页码信息文本字符串宽度
                var SizePageInfo = g.MeasureString(string.Format("{0}/{1}", PageCount, PageCount), Font);
                //提示信息文本字符串宽度
                var SizeMemo = g.MeasureString("单击右键进行管理!", Font);
                // The next link ends 10 pixels from the right edge, the previous link sits one
                // link width left of it, and the page label sits a further 10 pixels left of that.
                g.Dispose();
                //页码信息在窗体中的位置
                PageInfoRect = new RectangleF(new PointF(ClientRect.Width - SizeUp.Width * 2 - SizePageInfo.Width - 20, FaceRect.Height + 3), SizePageInfo);
                //下一页信息在窗体中的位置
                PageDownRect = new RectangleF(new PointF(ClientRect.Width - SizeUp.Width - 10, FaceRect.Height + 3), SizeUp);
                //上一页信息在窗体中的位置
                PageUpRect = new RectangleF(new PointF(ClientRect.Width - SizeUp.Width * 2 - 10, FaceRect.Height + 3), SizeUp);
                //提示信息在窗体中的位置
                MemoRect = new RectangleF(new PointF(6, FaceRect.Height + 3), SizeMemo);
                //文本鼠标滑过的颜色
                HoveColor = Color.Blue;
                // Renders page 0 into the cache so the first paint has a grid to draw.
                DrawBackImage();
            }
            catch(Exception exp)
            {
                Console.WriteLine(exp);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rounds up, so 25 images at 24 per page give 1.04 and then 2 pages. An empty list gives 0
        /// pages. PageIndex is brought back to the last page whenever it lies past it, or to 0 when
        /// no page remains.
        /// </summary>
        private void UpdatePageCount()
        {
            //总页数
            var Count = (float)DrawImages.Count / PageImageCount;
            PageCount = Count > (int)Count ? (int)Count + 1 : (int)Count;
            if (PageIndex > PageCount - 1) PageIndex = Math.Max(PageCount - 1, 0);
        }

        /// <summary>
        /// Images are laid out row by row, so cell (row i, column j) shows
        /// DrawImages[PageIndex*PageImageCount + i*_nColumns + j]. The count test stops at the end
        /// of a partial last page. For example, 25 images on page 1 with 24 per page fill only cell
        /// (0,0), with image 24.
        /// </summary>
        private void DrawBackImage()
        {
            // The previous bitmap is disposed before it is replaced.
            _Bitmap?.Dispose();
            _Bitmap = new Bitmap(_nBitmapWidth, _nBitmapHeight);
            Graphics g = Graphics.FromImage(_Bitmap);
            using (var brush = new SolidBrush(BackgroundColor))
                g.FillRectangle(brush, 0, 0, _nBitmapWidth, _nBitmapHeight);
            // One vertical line is drawn at the left edge of each column and one horizontal line
            // at the top of each row. The border rectangle drawn afterwards closes the right and
            // bottom edges.
            for (var i = 0; i < _nColumns; i++)
            {
                using (var pen = new Pen(VLinesColor))
                    g.DrawLine(pen, i * _nItemWidth, 0, i * _nItemWidth, _nBitmapHeight - 1);
            }
            for (var i = 0; i < _nRows; i++)
            {
                using (var pen = new Pen(HLinesColor))
                    g.DrawLine(pen, 0, i * _nItemHeight, _nBitmapWidth - 1, i * _nItemHeight);
            }
            using (var pen = new Pen(BorderColor))
                g.DrawRectangle(pen, 0, 0, _nBitmapWidth - 1, _nBitmapHeight - 1);
            for (var j = 0; j < _nColumns; j++)
            {
                for (var i = 0; i < _nRows; i++)
                {
                    if (i * _nColumns + j < DrawImages.Count - PageIndex * PageImageCount)
                    {
                        // The image is inset by half the spacing. With 6 pixels of spacing, it
                        // starts 3 pixels inside its cell.
                        g.DrawImage(DrawImages[PageIndex * PageImageCount + i * _nColumns + j].Image, new RectangleF(j * _nItemWidth + _nHSpace / 2, i * _nItemHeight + _nVSpace / 2, _imageWidth, _imageHeight));
                    }
                }
            }
            g.Dispose();
        }

        /// <summary>
        /// 弹出QQ表情框
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void Show(int x, int y)
        {
            // Every Show overload ends in the four-argument form, with no anchor control and zero
            // offset by default.
            Show(x, y, 0);
        }
        /// <summary>
        /// 弹出QQ表情框
        /// </summary>
        /// <param name="x">坐标X属性</param>
        /// <param name="y">坐标Y属性</param>
        /// <param name="offsetHeight">高度偏移量</param>
        public void Show(int x, int y, int offsetHeight)
        {
            Show(x, y, null, offsetHeight);
        }
        /// <summary>
        /// 在指定控制弹出QQ表
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="ctl"></param>
        public void Show(int x, int y, Control ctl)
        {
            Show(x, y, ctl, 0);
        }
        /// <summary>
        /// 在指定控件弹出QQ表情
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="ctl"></param>
        /// <param name="offsetHeight">高度偏移量</param>
        public void Show(int x, int y, Control ctl, int offsetHeight)
        {
            // Negative coordinates are clamped to 0. If the popup would run past the bottom of the
            // primary working area, it moves up by its own height plus the anchor control's bottom
            // plus offsetHeight. For example, y=700, Height 141 and a work height of 800 overflow,
            // and a control at Top 20 with Height 30 gives 700-141-50=509.
            var p = new Point(x, y);
            var ctlHeight = 0;
            if (ctl != null)
            {
                ctlHeight = ctl.Top + ctl.Height;
            }
            if (p.X < 0)
            {
                p = new Point(0, p.Y);
            }
            if (p.Y < 0)
            {
                p = new Point(p.X, 0);
            }
            if (p.Y + Height > Screen.PrimaryScreen.WorkingArea.Height)
            {
                p = new Point(p.X, p.Y - Height - ctlHeight - offsetHeight);
            }
            // Right overflow shifts the popup left by exactly the overflow. For example, x=1900
            // with width 241 on a 1920-wide area becomes 1679.
            if (p.X + Width > Screen.PrimaryScreen.WorkingArea.Width)
            {
                p = new Point(p.X - (p.X + Width - Screen.PrimaryScreen.WorkingArea.Width), p.Y);
            }
            Left = p.X;
            Top = p.Y;
            // The preview and the dialog flag are reset so a fresh popup starts without a stale
            // preview.
            Demo.Visible = false;
            IsShowDialog = false;
            Show();
            // Refresh paints immediately instead of waiting for the next paint message.
            Refresh();
        }

        /// <summary>
        /// Leaving the form clears the highlight so no cell stays marked.
        /// </summary>
        protected override void OnMouseLeave(EventArgs ea)
        {
            base.OnMouseLeave(ea);
            _nCoordX = -1;
            _nCoordY = -1;
            Invalidate();
        }

        /// <summary>
        /// The popup hides and its context menu closes as soon as it loses focus, unless one of its
        /// own dialogs took the focus.
        /// </summary>
        protected override void OnDeactivate(EventArgs ea)
        {
            if (IsShowDialog) return;
            ImageMenu.Hide();
            Hide();
        }

        /// <summary>
        /// If no cell is highlighted, the first key press of any kind, Escape included, only
        /// highlights cell (0,0) and returns. Arrow keys are bounded by the grid size, not by the
        /// image count, so they can reach empty cells where Enter does nothing.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs kea)
        {
            var key = kea.KeyCode;
            if (DrawImages == null || DrawImages.Count == 0) return;
            if (_nCoordX == -1 || _nCoordY == -1)
            {
                _nCoordX = 0;
                _nCoordY = 0;
                Invalidate();
                return;
            }

            switch (key)
            {
                case Keys.Down:
                    if (_nCoordY < _nRows - 1)
                    {
                        _nCoordY++;
                        Invalidate();
                    }
                    break;
                case Keys.Up:
                    if (_nCoordY > 0)
                    {
                        _nCoordY--;
                        Invalidate();
                    }
                    break;
                case Keys.Right:
                    if (_nCoordX < _nColumns - 1)
                    {
                        _nCoordX++;
                        Invalidate();
                    }
                    break;
                case Keys.Left:
                    if (_nCoordX > 0)
                    {
                        _nCoordX--;
                        Invalidate();
                    }
                    break;
                case Keys.Enter:
                case Keys.Space:
                    // For example, page 1 with 24 per page, row 2 and column 3 of 8 columns give
                    // 24+16+3=43.
                    imageIndex = PageIndex * PageImageCount + _nCoordY * _nColumns + _nCoordX;
                    // The selection only happens when Selected has a handler. Otherwise the popup
                    // stays open.
                    if (Selected != null && imageIndex >= 0 && imageIndex < DrawImages.Count)
                    {
                        OnSelected(new SelectFaceArgs(DrawImages[imageIndex]));
                        _nCoordX = -1;
                        _nCoordY = -1;
                        Hide();
                    }
                    break;
                case Keys.Escape:
                    _nCoordX = -1;
                    _nCoordY = -1;
                    Hide();
                    break;
                    //向前翻页命令
                case Keys.PageUp:
                    GoToPage(PageIndex - 1);
                    break;
                    //向后翻页命令
                case Keys.PageDown:
                    GoToPage(PageIndex + 1);
                    break;
                    //翻到末页命令
                case Keys.End:
                    GoToPage(PageCount - 1);
                    break;
                    //翻到首页命令
                case Keys.Home:
                    GoToPage(0);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the given page, as the paging links do, when it lies within 0..PageCount-1 and is
        /// not the current one.
        /// </summary>
        private void GoToPage(int index)
        {
            if (index < 0 || index > PageCount - 1 || index == PageIndex) return;
            // The preview is hidden because it shows an image from the old page. The highlighted
            // coordinates are kept, and paint shows them only if that cell holds an image on the
            // new page.
            Demo.Visible = false;
            PageIndex = index;
            DrawBackImage();
            Invalidate();
        }

        /// <summary>
        /// Outside the grid, every move clears the highlight and invalidates, and that repaint is
        /// what recolors the paging links under the pointer.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            HoveUp = PageUpRect.Contains(e.Location);
            HoveDown = PageDownRect.Contains(e.Location);
            if (Rect.Contains(e.Location) == false)
            {
                _nCoordX = -1;
                _nCoordY = -1;
                Invalidate();
                base.OnMouseMove(e);
                return;
            }
            // With no images the handler returns early, so base.OnMouseMove is not called and no
            // MouseMove event is raised.
            if (DrawImages == null || DrawImages.Count == 0) return;
            // The cell comes from integer division. For example, x=65 with 30-pixel cells is
            // column 2. The index and preview are only recomputed when the cell changes.
            if (e.X / _nItemWidth != _nCoordX || e.Y / _nItemHeight != _nCoordY)
            {
                _nCoordX = e.X / _nItemWidth;
                _nCoordY = e.Y / _nItemHeight;
                imageIndex = PageIndex * PageImageCount + _nCoordY * _nColumns + _nCoordX;
                if (imageIndex >= 0 && imageIndex < DrawImages.Count)
                {
                    IsShowDialog = false;
                    Demo.Visible = ShowDemo;
                    // Over the first three columns the preview moves to the right edge, and over
                    // the last three it moves to the left edge. Between them it keeps its place.
                    // With 8 columns, column 5 gives 8-5=3, so it moves left.
                    if (_nCoordX <= 2)
                    {
                        Demo.Left = Width - Demo.Width;
                    }
                    else if (_nColumns - _nCoordX <= 3)
                    {
                        Demo.Left = 0;
                    }
                    var img = DrawImages[imageIndex].Image;
                    if (img != null)
                    {
                        // Images larger than the preview are zoomed to fit, and smaller ones are
                        // centered at their own size.
                        if (img.Width > Demo.Width || img.Height > Demo.Height)
                        {
                            Demo.SizeMode = PictureBoxSizeMode.Zoom;
                        }
                        else
                        {
                            Demo.SizeMode = PictureBoxSizeMode.CenterImage;
                        }
                        Demo.Image = img;
                    }
                }
                else
                {
                    // An empty cell hides the preview while the highlight index still points past
                    // the list.
                    Demo.Visible = false;
                }
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Only a left press inside the grid sets the pressed look.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (Rect.Contains(e.Location))
            {
                if (e.Button == MouseButtons.Left)
                {
                    _bIsMouseDown = true;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The selection uses the cell from the last mouse move, not the release point. Unlike
        /// Enter, a release leaves _nCoordX/_nCoordY as they are after hiding.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (Rect.Contains(e.Location))
            {
                if (e.Button == MouseButtons.Left)
                {
                    if (DrawImages == null) return;

                    _bIsMouseDown = false;
                    imageIndex = PageIndex * PageImageCount + _nCoordY * _nColumns + _nCoordX;
                    if (Selected != null && imageIndex >= 0 && imageIndex < DrawImages.Count)
                    {
                        OnSelected(new SelectFaceArgs(DrawImages[imageIndex]));
                        Hide();
                    }
                }
            }
        }

        /// <summary>
        /// A right click over the grid opens the menu only when CanManage is true. Delete is
        /// enabled only when imageIndex, from the last move or selection, points at an entry
        /// flagged IsCustom.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (Rect.Contains(e.Location))
            {
                if (CanManage)
                {
                    if (e.Button == MouseButtons.Right)
                    {
                        if (imageIndex >= 0 && imageIndex < DrawImages.Count)
                        {
                            DeleteItem.Enabled = DrawImages[imageIndex].IsCustom;
                        }
                        else
                        {
                            DeleteItem.Enabled = false;
                        }
                        ImageMenu.Show(Control.MousePosition);
                    }
                }
            }
            //上一页
            if (PageUpRect.Contains(e.Location))
            {
                if (PageIndex > 0)
                {
                    Demo.Visible = false;
                    PageIndex--;
                    DrawBackImage();
                    Invalidate();
                }
            }
            //下一页
            if (PageDownRect.Contains(e.Location))
            {
                if (PageIndex < PageCount - 1)
                {
                    Demo.Visible = false;
                    PageIndex++;
                    DrawBackImage();
                    Invalidate();
                }
            }
            base.OnMouseClick(e);
        }

        /// <summary>
        /// The whole form is drawn here rather than in OnPaint. The overlay is built in a scratch
        /// bitmap and copied over FaceRect in one call.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pe)
        {
            var g = pe.Graphics;
            g.PageUnit = GraphicsUnit.Pixel;
            //设置输出质量
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.Clear(Color.White);
            //绘制客户区边框
            using (var pen = new Pen(BorderColor))
                g.DrawRectangle(pen, ClientRect);
            //离线缓存背景图像
            using (var bmp = new Bitmap(_nBitmapWidth, _nBitmapHeight))
            {
                using (var _g = Graphics.FromImage(bmp))
                {
                    _g.DrawImage(_Bitmap, FaceRect);
                    //绘制离面图像的背景色和边框
                    if (DrawImages != null && DrawImages.Count > 0)
                    {
                        // The highlight is drawn only when the cell holds an image on this page,
                        // using the same bound as DrawBackImage.
                        if (_nCoordX != -1 && _nCoordY != -1 && _nCoordY * _nColumns + _nCoordX < DrawImages.Count - PageIndex * PageImageCount)
                        {
                            // The fill is inset one pixel so the grid lines stay visible. The
                            // image is then redrawn on top because the fill covers it, and a
                            // border is drawn around the whole cell.
                            using (var brush = new SolidBrush(BackgroundOverColor))
                                _g.FillRectangle(brush, _nCoordX * _nItemWidth + 1, _nCoordY * _nItemHeight + 1, _nItemWidth - 1, _nItemHeight - 1);
                            if (_bIsMouseDown)
                            {
                                _g.DrawImage(DrawImages[PageIndex * PageImageCount + _nCoordY * _nColumns + _nCoordX].Image, _nCoordX * _nItemWidth + _nHSpace / 2 + 1, _nCoordY * _nItemHeight + _nVSpace / 2 + 1, _imageWidth, _imageHeight);
                            }
                            else
                            {
                                _g.DrawImage(DrawImages[PageIndex * PageImageCount + _nCoordY * _nColumns + _nCoordX].Image, _nCoordX * _nItemWidth + _nHSpace / 2, _nCoordY * _nItemHeight + _nVSpace / 2, _imageWidth, _imageHeight);
                            }
                            using (var pen = new Pen(BorderColor))
                                _g.DrawRectangle(pen, _nCoordX * _nItemWidth, _nCoordY * _nItemHeight, _nItemWidth, _nItemHeight);
                        }
                    }
                }

                g.DrawImage(bmp, FaceRect);

                // The hint text and the page label appear only when CanManage is true. The page is
                // shown 1-based.
                if (CanManage)
                {
                    //绘制提示文本
                    using (var brush = new SolidBrush(Color.Black))
                    {
                        g.DrawString("单击右键进行管理!", Font, brush, MemoRect, sf);
                        g.DrawString(string.Format("{0}/{1}", PageIndex + 1, PageCount), Font, brush, PageInfoRect, sf);
                    }
                }
                //绘制上一页
                using (var brush = new SolidBrush(HoveUp ? HoveColor : Color.Black))
                {
                    g.DrawString("上一页", Font, brush, PageUpRect, sf);
                }
                //绘制下一页
                using (var brush = new SolidBrush(HoveDown ? HoveColor : Color.Black))
                {
                    g.DrawString("下一页", Font, brush, PageDownRect, sf);
                }
            }
        }

        /// <summary>
        /// Raises Selected with the chosen entry. Being virtual, it can be overridden to act before
        /// or instead of the handlers.
        /// </summary>
        protected virtual void OnSelected(SelectFaceArgs e)
        {
            if (Selected != null) Selected(this, e);
        }

        /// <summary>
        /// The menu is owned by the components container. AutoScaleMode is None, so the pixel
        /// layout that Init computes is not rescaled.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            Demo = new PictureBox();
            ImageMenu = new ContextMenuStrip(components);
            AddItem = new ToolStripMenuItem();
            DeleteItem = new ToolStripMenuItem();
            ((ISupportInitialize)Demo).BeginInit();
            ImageMenu.SuspendLayout();
            SuspendLayout();
            // 
            // Demo
            // 
            Demo.BackColor = Color.White;
            Demo.BorderStyle = BorderStyle.FixedSingle;
            Demo.Location = new Point(0, 0);
            Demo.Name = "Demo";
            Demo.Size = new Size(72, 72);
            Demo.SizeMode = PictureBoxSizeMode.CenterImage;
            Demo.TabIndex = 0;
            Demo.TabStop = false;
            Demo.VisibleChanged += Demo_VisibleChanged;
            Demo.MouseEnter += Demo_MouseEnter;
            // 
            // ImageMenu
            // 
            ImageMenu.Items.AddRange(new ToolStripItem[] { AddItem, DeleteItem });
            ImageMenu.Name = "Menu";
            ImageMenu.Size = new Size(113, 48);
            // 
            // AddItem
            // 
            AddItem.Name = "AddItem";
            AddItem.Size = new Size(112, 22);
            AddItem.Text = "增加(&A)";
            AddItem.Click += AddItem_Click;
            // 
            // DeleteItem
            // 
            DeleteItem.Name = "DeleteItem";
            DeleteItem.Size = new Size(112, 22);
            DeleteItem.Text = "删除(&D)";
            DeleteItem.Click += DeleteItem_Click;
            // 
            // ImagePopup
            // 
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(292, 266);
            ControlBox = false;
            Controls.Add(Demo);
            DoubleBuffered = true;
            FormBorderStyle = FormBorderStyle.None;
            Name = "ImagePopup";
            StartPosition = FormStartPosition.Manual;
            ((ISupportInitialize)Demo).EndInit();
            ImageMenu.ResumeLayout(false);
            ResumeLayout(false);

        }

        /// <summary>
        /// When the pointer reaches the preview, it jumps to the opposite edge so the pointer is
        /// back over the grid.
        /// </summary>
        private void Demo_MouseEnter(object sender, EventArgs e)
        {
            if (Demo.Left == 0)
            {
                Demo.Left = Width - Demo.Width;
            }
            else
            {
                Demo.Left = 0;
            }
        }

        /// <summary>
        /// Deleting only flags the entry. Images is saved with the flag set, and the next Init
        /// removes its file and drops it from the lists.
        /// </summary>
        private void DeleteItem_Click(object sender, EventArgs e)
        {
            try
            {
                IsShowDialog = true;
                if (MessageBox.Show(this, "请您确认删除?", "提示信息", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) == DialogResult.OK)
                {
                    // The entry is found by MD5 rather than by reference, and the first match in
                    // Images is flagged. If imageIndex is out of range, the exception is caught
                    // below and traced.
                    ImageEntity item = Images.Find(t => t.MD5 == DrawImages[imageIndex].MD5);
                    if (item != null)
                    {
                        item.IsDelete = true;
                    }
                    DrawImages.Clear();
                    DrawImages = Images.FindAll(t => !t.IsDelete);
                    try
                    {
                        Tools.BinarySerializer<List<ImageEntity>>(Images, Path.Combine(Application.StartupPath, ImagePath + "Images.db"));
                    }
                    catch (Exception exp)
                    {
                        System.Diagnostics.Trace.WriteLine(exp);
                    }
                    // Recounting pages pulls PageIndex back when the deleted image emptied the
                    // last page, before the cache is redrawn.
                    UpdatePageCount();
                    DrawBackImage();
                    Invalidate();
                }
            }
            catch (Exception exp)
            {
                System.Diagnostics.Trace.WriteLine(exp);
            }
            finally
            {
                // The flag is cleared even on failure so the popup hides again on deactivate.
                IsShowDialog = false;
            }
        }

        private void AddItem_Click(object sender, EventArgs e)
        {
            CustomHead();
        }
        /// <summary>
        /// Returns true after a confirmed dialog that reaches the save. Returns false on cancel, on
        /// a duplicate or failure when one file was chosen, or on any escaping exception, which is
        /// swallowed.
        /// </summary>
        private bool CustomHead()
        {
            OpenFileDialog fileDialog = null;
            try
            {
                Demo.Visible = false;
                IsShowDialog = true;
                int samCount = 0;
                int errorCount = 0;
                fileDialog = new OpenFileDialog
                {
                    Filter = @"图像文件 (*.jpg;*.png;*.gif;*.bmp)|*.jpg;*.jpeg;*.png;*.gif;*.bmp|JPEG 文件 (*.jpg;*.jpeg)|*.jpg;*.jpeg|PNG 文件 (*.png)|*.png|GIF 文件 (*.gif)|*.gif|位图文件 (*.bmp)|*.bmp|所有文件 (*.*)|*.*",
                    FilterIndex = 0,
                    Title = "选择头像",
                    RestoreDirectory = true,
                    Multiselect = true
                };
                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    foreach (string file in fileDialog.FileNames)
                    {
                        if (File.Exists(file))
                        {
                            try
                            {
                                // A new GUID name with the original extension means copies never
                                // overwrite each other.
                                string relativeDirectory = string.Format(CustomImagePath + "{0}{1}", Guid.NewGuid(), Path.GetExtension(file));
                                string localFileName = Path.Combine(Application.StartupPath, relativeDirectory);
                                try
                                {
                                    // Each file must load as an image. The loaded image is
                                    // disposed right away, and a failure counts as an error and
                                    // skips the file.
                                    Image.FromFile(file).Dispose();
                                }
                                catch
                                {
                                    errorCount++;
                                    continue;
                                }
                                Tools.CreateDir(Path.GetDirectoryName(localFileName));
                                // A file already inside the target folder is neither copied nor
                                // checked against DrawImages. Its entity is built from the file
                                // itself and only checked against Images below.
                                if (Path.GetDirectoryName(file).Equals(Path.GetDirectoryName(localFileName)) == false)
                                {
                                    // MD5 values are compared case-insensitively against the
                                    // visible entries, and a match counts as a duplicate.
                                    string tmpImgMD5 = SecurityHelper.GetMD5(file);
                                    if (DrawImages.Exists(item => item.MD5.ToLower() == tmpImgMD5.ToLower()))
                                    {
                                        samCount++;
                                        continue;
                                    }
                                    File.Copy(file, localFileName, true);
                                }
                                else
                                {
                                    localFileName = file;
                                }
                                ImageEntity img = new ImageEntity(localFileName) { IsCustom = true };
                                // If Images already holds this MD5, for example an entry flagged
                                // IsDelete, that entry is revived instead of adding a second one.
                                if (Images.Exists(item => item.MD5.ToLower() == img.MD5.ToLower()) == false)
                                {
                                    Images.Add(img);
                                }
                                else
                                {
                                    ImageEntity same = Images.Find(item => item.MD5.ToLower() == img.MD5.ToLower());
                                    if (same != null)
                                    {
                                        same.IsDelete = false;
                                    }
                                }
                                // DrawImages is rebuilt after every file, so later files in the
                                // same batch are checked against the ones just added.
                                DrawImages.Clear();
                                DrawImages = Images.FindAll(item => item.IsDelete == false);
                            }
                            catch
                            {
                                errorCount++;
                            }
                        }
                    }
                    // For several files, a summary is shown where added equals selected minus
                    // duplicates minus errors. For example, 5 selected with 1 duplicate and 1
                    // error report 3 added.
                    if (fileDialog.FileNames.Length > 1)
                    {
                        DrawBackImage();
                        Invalidate();
                        MessageBox.Show(this,
                                      string.Format("共选择{0}个表情，{1}个表情己存在，成功添加{2}个表情,添加失败{3}个表情！", fileDialog.FileNames.Length, samCount, fileDialog.FileNames.Length - samCount - errorCount, errorCount),
                                      @"提示信息",
                                      MessageBoxButtons.OK,
                                      MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        // For a single file, a duplicate or an error returns before the save and
                        // the page recount, and the grid is not redrawn.
                        if (samCount > 0)
                        {
                            MessageBox.Show(this, @"表情已存在，请重新选择！", @"提示信息", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return false;
                        }
                        if (errorCount > 0)
                        {
                            MessageBox.Show(this, @"表情添加失败，请重新选择！", @"提示信息", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return false;
                        }
                        DrawBackImage();
                        Invalidate();
                        MessageBox.Show(this, @"表情添加成功！", @"提示信息", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    try
                    {
                        // Images, flagged entries included, is written back. A failed write is
                        // only traced.
                        Tools.BinarySerializer<List<ImageEntity>>(Images, Path.Combine(Application.StartupPath, ImagePath + "Images.db"));
                    }
                    catch (Exception exp)
                    {
                        System.Diagnostics.Trace.WriteLine(exp);
                    }
                    // Page count is refreshed so the new images can be reached by the paging
                    // links.
                    UpdatePageCount();
                    return true;
                }
            }
            catch
            {
            }
            finally
            {
                // Runs on every exit path, so the popup hides on deactivate again and the dialog
                // is released.
                IsShowDialog = false;
                fileDialog?.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Hiding the preview drops its image reference and repaints the empty box right away.
        /// </summary>
        private void Demo_VisibleChanged(object sender, EventArgs e)
        {
            if (Demo.Visible == false)
            {
                Demo.Image = null;
                Demo.Refresh();
            }
        }
    }
}
