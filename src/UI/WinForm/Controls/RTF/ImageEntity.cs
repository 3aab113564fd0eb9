/*
 * Describes one image file for the RTF controls. The constructor loads the image, hashes the file
 * and splits its path, storing locations relative to the application's startup folder. The
 * FullName and FilePath getters join those relative parts back onto Application.StartupPath, so
 * callers always read absolute paths while the fields keep relative ones. If a file fails to load,
 * Image and MD5 stay null and the file is deleted from disk.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Framework.Utility;

namespace Framework.UI.WinForm.Controls.RTF
{
    /// <summary>
    /// 图片实体类
    /// </summary>
    [Serializable]
    public class ImageEntity
    {
        #region Private fields
        private string _fullName;
        private string _filePath;
        private string fileName;
        private string relativePath;
        private bool isCustom; //新增图片标识
        private Image image;
        private string md5;
        private object tag;

        private bool isDelete;
        #endregion

        #region Constructor
        public ImageEntity()
        {
        }

        /// <summary>
        /// Example with StartupPath C:\App and fullName C:\App\img\a.png: FullName is stored as
        /// img\a.png, FilePath and RelativePath as img, and FileName as a.png. Replace removes
        /// every occurrence of the prefix, not only a leading one. A path outside the startup
        /// folder is stored unchanged, and Path.Combine later returns it as is.
        /// </summary>
        public ImageEntity(string fullName)
            : this()
        {
            FullName = fullName.Replace(Application.StartupPath + "\\", "");
            //文件路径不包含文件名
            FilePath = Path.GetDirectoryName(fullName).Replace(Application.StartupPath + "\\", "");
            // FilePath's getter has already joined StartupPath back on, so the prefix has to be
            // stripped a second time to get the relative directory.
            RelativePath = FilePath.Replace(Application.StartupPath + "\\", "");
            FileName = Path.GetFileName(fullName);
            try
            {
                Image = Image.FromFile(fullName);
                MD5 = SecurityHelper.GetMD5(fullName);
            }
            catch (Exception ex)
            {
                // When loading or hashing fails, the entity is kept with a null Image and an unset
                // MD5. Errors from deleting the file are swallowed, so this block never throws.
                Image = null;
                try
                {
                    File.Delete(fullName);
                }
                catch { }
                Debug.WriteLine(fullName);
                Debug.WriteLine(ex);
            }
        }

        public ImageEntity(string fullName, object tag) : this(fullName)
        {
            // Tag has a private setter, so this constructor is the only place it is assigned.
            Tag = tag;
        }

        #endregion

        #region Public properties

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public string FullName
        {
            get { return Path.Combine(Application.StartupPath,_fullName); }
            set{_fullName = value;}
        }

        /// <summary>
        /// 不包含文件名的相对路径
        /// </summary>
        public string RelativePath
        {
            get { return relativePath; }
            set { relativePath = value; }
        }

        /// <summary>
        /// 不包含文件名的路径
        /// </summary>
        public string FilePath
        {
            get { return Path.Combine(Application.StartupPath, _filePath); }
            set { _filePath = value; }
        }

        public bool IsCustom
        {
            get { return isCustom; }
            set { isCustom = value; }
        }

        public Image Image
        {
            get { return image; }
            set { image = value; }
        }

        public string MD5
        {
            get { return md5; }
            set { md5 = value; }
        }

        public object Tag
        {
            get { return tag; }
            private set { tag = value; }
        }

        public bool IsDelete
        {
            get { return isDelete; }
            set { isDelete = value; }
        }
        #endregion
    }
}
