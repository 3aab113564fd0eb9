/*
 * Helpers that save and load objects with BinaryFormatter and create a directory path one level at
 * a time.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Framework.Utility
{
    public class Tools
    {        
        #region 二进制序列化

        /// <summary>
        /// 序列化对象到二进制文件
        /// </summary>
        /// <param name="obj">要序列化的对象</param>
        /// <param name="filename">文件名</param>
        public static void BinarySerializer<T>(T obj, string filename)
        {
            // Serializing into memory first means the file is written only after serialization
            // succeeds. On failure any existing file is left untouched, and the exception is
            // traced and rethrown.
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                try
                {
                    formatter.Serialize(stream, obj);
                }
                catch (System.Runtime.Serialization.SerializationException e)
                {
                    Trace.WriteLine(e);
                    throw;
                }
                File.WriteAllBytes(filename, stream.ToArray());
            }
        }


        public static T BinaryDeserialize<T>(string filename)
        {
            if (!File.Exists(filename))
            {
                // A missing file yields default(T), which is null for reference types.
                return default(T);
            }
            T returnValue = default(T);
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                BinaryFormatter formatter = new BinaryFormatter();

                try
                {
                    returnValue = (T)formatter.Deserialize(fs);
                }
                catch (System.Runtime.Serialization.SerializationException e)
                {
                    // A corrupt or incompatible file is traced and also yields default(T). A
                    // failed cast to T is not caught here.
                    Trace.WriteLine(e);
                }
            }
            return returnValue;
        }
        #endregion      

        /// <summary>
        /// 在指定的路径创建目录
        /// </summary>
        /// <param name="path">文件路径</param>
        public static void CreateDir(string path)
        {
            // Example: C:\a\b splits into C:, a and b, and the loop checks and creates C:\, C:\a\
            // and C:\a\b\ in turn. Nothing runs when the full path already exists.
            string[] pathList = path.Split(char.Parse(@"\"));
            string temp = "";
            if (!Directory.Exists(path))
            {
                foreach (var item in pathList)
                {
                    temp += item + @"\";
                    if (!Directory.Exists(temp))
                    {
                        Directory.CreateDirectory(temp);
                    }
                }
            }
        }
    }
}
