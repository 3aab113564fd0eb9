using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Framework.UI.WinForm.Controls.RTF;

namespace Framework.Tests
{
    /// <summary>
    /// Reaches the popup's protected handlers and its menu items, and keeps the last entry that
    /// Selected handed out.
    /// </summary>
    public class TestPopup : ImagePopup
    {
        public ImageEntity Chosen;

        public TestPopup(string folder)
        {
            ImagePath = folder;
            CustomImagePath = folder;
            CanManage = true;
            Selected += (sender, e) => Chosen = e.Img;
        }

        public void MoveTo(int x, int y)
        {
            OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
        }

        public void Up(int x, int y)
        {
            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        public void ClickAt(int x, int y, MouseButtons button)
        {
            OnMouseClick(new MouseEventArgs(button, 1, x, y, 0));
        }

        public void Key(Keys key)
        {
            OnKeyDown(new KeyEventArgs(key));
        }

        /// <summary>
        /// Presses Enter and returns the chosen entry's index in DrawImages (-1 for none), then
        /// presses a key so that cell 0,0 is highlighted again.
        /// </summary>
        public int Pick()
        {
            Chosen = null;
            Key(Keys.Enter);
            Key(Keys.Down);
            return DrawImages.IndexOf(Chosen);
        }

        /// <summary>
        /// Clicks a menu item ("AddItem" or "DeleteItem") as the context menu does.
        /// </summary>
        public void ClickMenu(string item)
        {
            var field = typeof(ImagePopup).GetField(item, BindingFlags.NonPublic | BindingFlags.Instance);
            ((ToolStripItem)field.GetValue(this)).PerformClick();
        }

        /// <summary>
        /// A new temporary folder, ending with a separator, holding count images of distinct
        /// colours named face00.png, face01.png and so on.
        /// </summary>
        public static string Faces(int count)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            for (int i = 0; i < count; i++)
            {
                Face(folder + string.Format("face{0:00}.png", i), i);
            }
            return folder;
        }

        public static void Face(string path, int seed)
        {
            using (var bitmap = new Bitmap(24, 24))
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.FromArgb(seed % 256, seed / 256 % 256, 99));
                }
                bitmap.Save(path, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Answers every modal dialog that opens until disposed: types fileName into a file
        /// dialog, then clicks its Open button, or the OK button of a message box.
        /// </summary>
        public static IDisposable AnswerDialogs(string fileName)
        {
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in new ArrayList(Application.OpenForms))
                {
                    if (!form.Modal) continue;
                    foreach (Control control in form.Controls)
                    {
                        var combo = control as ComboBox;
                        if (combo != null && combo.DropDownStyle == ComboBoxStyle.DropDown) combo.Text = fileName;
                    }
                    foreach (Control control in form.Controls)
                    {
                        if (control is Button && (control.Text == "Open" || control.Text == "OK")) ((Button)control).PerformClick();
                    }
                }
            };
            timer.Start();
            return timer;
        }
    }
}
