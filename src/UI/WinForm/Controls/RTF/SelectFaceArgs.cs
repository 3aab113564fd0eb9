/*
 * Packages an ImageEntity and an arbitrary tag object as event data; the constructors chain so
 * each sets only its newest field and leaves earlier ones to the previous overload.
 */
using System;

namespace Framework.UI.WinForm.Controls.RTF
{
    public class SelectFaceArgs : EventArgs
    {
        #region Private Members

        private ImageEntity img;
        private object tag;

        #endregion

        #region Ctor

        public SelectFaceArgs()
        {
        }

        public SelectFaceArgs(ImageEntity img)
            : this()
        {
            Img = img;
        }

        /// <summary>
        /// Chains through the one-argument constructor, so Img is assigned before Tag.
        /// </summary>
        public SelectFaceArgs(ImageEntity img, object tag)
            : this(img)
        {
            Tag = tag;
        }

        #endregion

        #region Properties

        public ImageEntity Img
        {
            get { return img; }
            set { img = value; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        #endregion
    }
}
