/*
 * Checks the helpers the popup relies on: ImageEntity loading a file, the MD5 functions, the
 * binary cache save and load, and nested folder creation, all against temporary files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Framework.UI.WinForm.Controls.RTF;
using Framework.Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Framework.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// Has no Serializable attribute, so saving a list that holds one makes BinarySerializer
        /// throw.
        /// </summary>
        private class NotSerializable { }

        [Fact]
        public void ImageEntityLoadsAGoodFileAndDeletesABrokenOne()
        {
            string folder = TestPopup.Faces(1);
            var good = new ImageEntity(folder + "face00.png");
            Assert.NotNull(good.Image);
            Assert.Equal("face00.png", good.FileName);
            Assert.Equal(SecurityHelper.GetMD5(folder + "face00.png"), good.MD5);

            // A file that does not load as an image leaves Image null and is deleted from disk.
            File.WriteAllText(folder + "broken.png", "not an image");
            var broken = new ImageEntity(folder + "broken.png");
            Assert.Null(broken.Image);
            Assert.False(File.Exists(folder + "broken.png"));
        }

        [Fact]
        public void MD5FormsAgree()
        {
            // The bytes 97, 98, 99 are "abc", so the string, file, stream and byte forms all hash
            // the same input; the string form returns lowercase hex and the others uppercase.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", SecurityHelper.GetStringMD5("abc"));

            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[] { 97, 98, 99 });
            string md5 = SecurityHelper.GetMD5(path);
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", md5);
            using (var stream = File.OpenRead(path))
            {
                Assert.Equal(md5, SecurityHelper.GetMD5(stream));
            }
            Assert.Equal(md5, SecurityHelper.GetMD5(new byte[] { 97, 98, 99 }));
            // Offset 1 and count 3 skip the zero byte on each side and hash just "abc".
            Assert.Equal(md5, SecurityHelper.GetMD5(new byte[] { 0, 97, 98, 99, 0 }, 1, 3));

            // A missing file throws rather than returning a value.
            Assert.Throws<FileNotFoundException>(() => SecurityHelper.GetMD5(path + ".missing"));
        }

        [Fact]
        public void BinaryCacheRoundTripsImagesAndMissingFileGivesNull()
        {
            string folder = TestPopup.Faces(2);
            var list = Directory.GetFiles(folder).Select(f => new ImageEntity(f)).ToList();
            Tools.BinarySerializer(list, folder + "Images.db");
            var back = Tools.BinaryDeserialize<List<ImageEntity>>(folder + "Images.db");
            Assert.Equal(list.Select(item => item.MD5), back.Select(item => item.MD5));
            // The Image survives the round trip with its 24-pixel width.
            Assert.Equal(24, back[1].Image.Width);

            // A failed save throws and leaves the previous cache whole.
            Assert.Throws<SerializationException>(() => Tools.BinarySerializer(new List<object> { new NotSerializable() }, folder + "Images.db"));
            Assert.Equal(2, Tools.BinaryDeserialize<List<ImageEntity>>(folder + "Images.db").Count);

            // Loading a cache file that does not exist returns null instead of throwing.
            Assert.Null(Tools.BinaryDeserialize<List<ImageEntity>>(folder + "missing.db"));
        }

        [Fact]
        public void CreateDirMakesNestedFolders()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Both folder levels are created by the one call.
            Tools.CreateDir(root + @"\a\b");
            Assert.True(Directory.Exists(Path.Combine(root, "a", "b")));
        }
    }
}
