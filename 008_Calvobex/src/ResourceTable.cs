using System;
using System.IO;
using System.Reflection;

internal class ResourceTable
{
    private class ArrayStore
    {
        #region  private 字段

        private static readonly TableNameGetter nameGetter;
        internal static readonly ArrayStore Instance;

        internal int[] Ints;
        internal long[] Longs;
        internal float[] Floats;
        internal double[] Doubles;
        #endregion

        #region 静态构造函数

        static ArrayStore()
        {
            nameGetter = new TableNameGetter(ResourceTable.GetEntryName);
            Instance = new ArrayStore();
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        private ArrayStore()
        {
            System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(nameGetter());
            stream = StreamDecompressor.egv(stream);

            this.ReadArrays(stream);
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="stream"></param>
        private void ReadArrays(Stream stream)
        {
            System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(stream);

            int count = binaryReader.ReadInt32() ^ 358584170;
            if (count > 0)
            {
                Ints = new int[count];
                while (--count >= 0)
                {
                    Ints[count] = binaryReader.ReadInt32() ^ 72323399;
                }
            }

            count = binaryReader.ReadInt32() ^ 20392639;
            if (count > 0)
            {
                Longs = new long[count];
                while (--count >= 0)
                {
                    Longs[count] = binaryReader.ReadInt64() ^ 159942246L;
                }
            }

            count = binaryReader.ReadInt32() ^ 2068355612;
            if (count > 0)
            {
                Floats = new float[count];
                while (--count >= 0)
                {
                    Floats[count] = binaryReader.ReadSingle();
                }
            }

            count = binaryReader.ReadInt32() ^ 841053030;
            if (count > 0)
            {
                Doubles = new double[count];
                while (--count >= 0)
                {
                    Doubles[count] = binaryReader.ReadDouble();
                }
            }
        }

        /// <summary>
        /// 二进制反序列化
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal static Array DeserializeBinary(byte[] buffer)
        {
            // 内存静态加载 byte数据
            MemoryStream memory = new MemoryStream(buffer);

            // 创建二进制序列化对象
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bin = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            Stream streamTmp = StreamDecompressor.egv(memory);            
            try
            {
                Array arr = (Array)bin.Deserialize(streamTmp);
                return arr;
            }
            finally
            {
                if (streamTmp != null)
                {
                    ((IDisposable)streamTmp).Dispose();
                }
            }
        }


        #endregion
    }


    delegate string TableNameGetter();

    #region public 方法
    public static int GetInt(int index)
    {
        return ResourceTable.ArrayStore.Instance.Ints[index];
    }
    public static long GetLong(int index)
    {
        return ResourceTable.ArrayStore.Instance.Longs[index];
    }
    public static float GetFloat(int index)
    {
        return ResourceTable.ArrayStore.Instance.Floats[index];
    }
    public static double GetDouble(int index)
    {
        return ResourceTable.ArrayStore.Instance.Doubles[index];
    }
    public static Array DeserializeArray(byte[] buffer)
    {
        return ResourceTable.ArrayStore.DeserializeBinary(buffer);
    }
    public static string GetEntryName()
    {
        char[] ou = "áÁóù".ToCharArray();
        char[] array = ou;
        for (int i = array.Length; i-- > 0; )
        {
            int num = i;
            array[num] ^= '\u0096';
        }
        return new string(array);
    }
    #endregion
}
