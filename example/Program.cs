using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Framework.UI.WinForm.Controls.RTF;

namespace Example
{
    /// <summary>
    /// The host's part: one button that opens the picker on the face folder given as the first
    /// argument and prints the chosen file name.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string folder = args[0].TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            Application.EnableVisualStyles();
            var form = new Form { Text = "ImagePopup", ClientSize = new Size(320, 120) };
            var button = new Button { Text = "表情", Location = new Point(10, 10) };
            ImagePopup popup = null;
            button.Click += (sender, e) =>
            {
                // Created on the first click, after the main form, so it stacks above it.
                if (popup == null)
                {
                    popup = new ImagePopup { ImagePath = folder, CustomImagePath = folder, CanManage = true, ShowDemo = true };
                    popup.Init(24, 24, 6, 6, 10, 3);
                    popup.Selected += (s, a) => Console.WriteLine("Selected: " + a.Img.FileName);
                }
                var corner = button.PointToScreen(new Point(0, button.Height));
                popup.Show(corner.X, corner.Y, button);
            };
            form.Controls.Add(button);
            Application.Run(form);
        }
    }
}
