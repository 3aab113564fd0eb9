/*
 * Exercises ImagePopup through TestPopup on temporary folders of generated faces. Each test builds
 * a fresh folder with TestPopup.Faces and calls Init before driving the popup with synthetic mouse
 * and key events or menu clicks. It then checks DrawImages, the chosen entry, visibility,
 * placement and the files left on disk. Menu actions that add or delete run inside AnswerDialogs
 * so that any modal dialog they open gets answered.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Framework.UI.WinForm.Controls.RTF;
using Framework.Utility;
using Xunit;

namespace Framework.Tests
{
    public class ImagePopupTests
    {
        [Fact]
        public void InitScansANewFolderThenLoadsTheCache()
        {
            // Three faces plus a text file: Init is expected to keep the three images, write the
            // Images.db cache and remove the file that does not load as an image.
            string folder = TestPopup.Faces(3);
            File.WriteAllText(folder + "notes.txt", "not an image");
            using (var popup = new TestPopup(folder))
            {
                Assert.True(popup.Init(24, 24, 6, 6, 10, 3));
                Assert.Equal(3, popup.DrawImages.Count);
                Assert.True(File.Exists(folder + "Images.db"));
                Assert.False(File.Exists(folder + "notes.txt"));
                Assert.Equal(301, popup.Width);
                Assert.Equal(111, popup.Height);

                // Before the second Init, face00.png vanishes from disk and face01.png is flagged
                // deleted in the cache. Only face02.png should come back, and the flagged file is
                // removed from the folder.
                File.Delete(folder + "face00.png");
                var cached = Tools.BinaryDeserialize<List<ImageEntity>>(folder + "Images.db");
                cached.Single(item => item.FileName == "face01.png").IsDelete = true;
                Tools.BinarySerializer(cached, folder + "Images.db");

                Assert.True(popup.Init(24, 24, 6, 6, 10, 3));
                Assert.Equal(new[] { "face02.png" }, popup.Images.Select(item => item.FileName));
                Assert.Single(popup.DrawImages);
                Assert.False(File.Exists(folder + "face01.png"));
            }
        }

        [Fact]
        public void MouseChoosesTheHoveredCellOnEveryPage()
        {
            using (var popup = new TestPopup(TestPopup.Faces(10)))
            {
                popup.Init(24, 24, 6, 6, 4, 2);
                // Hovering at x 45 on the first page and releasing chooses entry 1.
                popup.MoveTo(45, 15);
                popup.Up(45, 15);
                Assert.Same(popup.DrawImages[1], popup.Chosen);

                // 下一页 sits at the right end of the footer below the 61-pixel grid.
                popup.ClickAt(105, 70, MouseButtons.Left);
                // On the second page the top-left cell holds entry 8, because the first page held
                // the 4 by 2 grid.
                popup.MoveTo(15, 15);
                popup.Up(15, 15);
                Assert.Same(popup.DrawImages[8], popup.Chosen);
            }
        }

        [Fact]
        public void KeysHighlightMoveChooseAndHide()
        {
            using (var popup = new TestPopup(TestPopup.Faces(10)))
            {
                popup.Init(24, 24, 6, 6, 4, 2);
                popup.Show(0, 0);
                // The first arrow key only highlights cell 0,0. The next Right moves to column 1
                // and Down to row 1, so Enter chooses 1 * 4 + 1 = 5 and hides the popup.
                popup.Key(Keys.Right);
                popup.Key(Keys.Right);
                popup.Key(Keys.Down);
                popup.Key(Keys.Enter);
                Assert.Same(popup.DrawImages[5], popup.Chosen);
                Assert.False(popup.Visible);

                popup.Show(0, 0);
                // Escape hides the popup too, once a cell is highlighted.
                popup.Key(Keys.Down);
                popup.Key(Keys.Escape);
                Assert.False(popup.Visible);
            }
        }

        [Fact]
        public void ShowKeepsThePopupOnTheWorkingArea()
        {
            var area = Screen.PrimaryScreen.WorkingArea;
            using (var popup = new TestPopup(TestPopup.Faces(1)))
            using (var anchor = new Button { Top = 3, Height = 20 })
            {
                popup.Init(24, 24, 6, 6, 10, 3);
                // Coordinates left of or above the working area are clamped to 0, and an x near
                // the right edge is pulled back so the whole width fits.
                popup.Show(-5, -5);
                Assert.Equal(0, popup.Left);
                Assert.Equal(0, popup.Top);

                popup.Show(area.Width - 10, 0);
                Assert.Equal(area.Width - popup.Width, popup.Left);

                // Near the bottom the popup goes above the point: y minus its height, minus the
                // anchor's bottom (Top 3 + Height 20 = 23), minus the extra 7.
                popup.Show(0, area.Height - 10, anchor, 7);
                Assert.Equal(area.Height - 10 - popup.Height - 23 - 7, popup.Top);
                popup.Hide();
            }
        }

        [Fact]
        public void PagingKeysMoveBetweenThreePages()
        {
            using (var popup = new TestPopup(TestPopup.Faces(20)))
            {
                popup.Init(24, 24, 6, 6, 4, 2);
                // Twenty entries on 8-cell pages give pages starting at 0, 8 and 16. The first
                // PageDown leaves the first page showing, End jumps to the last page and Home to
                // the first, and paging past either end stays put.
                popup.Key(Keys.PageDown);
                Assert.Equal(0, popup.Pick());
                popup.Key(Keys.PageDown);
                Assert.Equal(8, popup.Pick());
                popup.Key(Keys.End);
                popup.Key(Keys.PageDown);
                Assert.Equal(16, popup.Pick());
                popup.Key(Keys.Home);
                popup.Key(Keys.PageUp);
                Assert.Equal(0, popup.Pick());
                popup.Key(Keys.End);
                popup.Key(Keys.PageUp);
                Assert.Equal(8, popup.Pick());
            }
        }

        [Fact]
        public void DeletingTheLastImageOfTheLastPageShowsThePageBefore()
        {
            // Seventeen entries leave entry 16 alone on the third page.
            string folder = TestPopup.Faces(17);
            using (var popup = new TestPopup(folder))
            {
                popup.Init(24, 24, 6, 6, 4, 2);
                // Marked custom before the delete, as entries added through the menu are.
                popup.DrawImages[16].IsCustom = true;
                // Two footer clicks reach the third page, then the hovered top-left cell, entry
                // 16, is right-clicked before the menu item is clicked.
                popup.ClickAt(105, 70, MouseButtons.Left);
                popup.ClickAt(105, 70, MouseButtons.Left);
                popup.MoveTo(15, 15);
                popup.ClickAt(15, 15, MouseButtons.Right);
                using (TestPopup.AnswerDialogs(null))
                {
                    popup.ClickMenu("DeleteItem");
                }
                // With the third page now empty, the second page is shown, so its top-left pick is
                // entry 8.
                Assert.Equal(16, popup.DrawImages.Count);
                Assert.Equal(8, popup.Pick());
            }
        }

        [Fact]
        public void AddCopiesAFileFromAnotherFolder()
        {
            string folder = TestPopup.Faces(2);
            string other = TestPopup.Faces(0) + "new.png";
            // Seed 500 gives a colour unlike face00 and face01, so the new file differs in content
            // from both.
            TestPopup.Face(other, 500);
            using (var popup = new TestPopup(folder))
            {
                popup.Init(24, 24, 6, 6, 4, 2);
                using (TestPopup.AnswerDialogs(other))
                {
                    popup.ClickMenu("AddItem");
                }
                // The copy joins as a custom entry whose MD5 matches the source file, and a third
                // png appears in the folder.
                Assert.Equal(3, popup.DrawImages.Count);
                Assert.True(popup.DrawImages[2].IsCustom);
                Assert.Equal(SecurityHelper.GetMD5(other), popup.DrawImages[2].MD5);
                Assert.Equal(3, Directory.GetFiles(folder, "*.png").Length);
            }
        }

        [Fact]
        public void AddTakesAFilePutIntoTheFolderByHand()
        {
            string folder = TestPopup.Faces(2);
            using (var popup = new TestPopup(folder))
            {
                popup.Init(24, 24, 6, 6, 4, 2);
                // The file is already in the folder when it is added, so the entry keeps its name
                // and no second copy is written; a fresh Init still finds three entries.
                TestPopup.Face(folder + "byhand.png", 500);
                using (TestPopup.AnswerDialogs(folder + "byhand.png"))
                {
                    popup.ClickMenu("AddItem");
                }
                Assert.Equal("byhand.png", popup.DrawImages[2].FileName);

                popup.Init(24, 24, 6, 6, 4, 2);
                Assert.Equal(3, popup.DrawImages.Count);
                Assert.Contains(popup.DrawImages, item => item.FileName == "byhand.png");
                Assert.Equal(3, Directory.GetFiles(folder, "*.png").Length);
            }
        }
    }
}
