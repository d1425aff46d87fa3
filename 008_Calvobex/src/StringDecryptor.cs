using System.IO;
using System.Reflection;

/// <summary>
/// 字符串解密
/// </summary>
internal sealed class StringDecryptor
{
    private delegate string KeyNameGetter();

    private sealed class KeyedStringDecoder
    {
        #region  private 字段

        private static readonly KeyNameGetter keyNameGetter;
        public static readonly StringDecryptor.KeyedStringDecoder Instance;

        private byte[] keyBytes;
        #endregion

        #region 构造函数

        static KeyedStringDecoder()
        {
            keyNameGetter = new KeyNameGetter(StringDecryptor.GetResourceKey);
            Instance = new KeyedStringDecoder();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        private KeyedStringDecoder()
        {
            System.IO.Stream mfs = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(keyNameGetter());

            if (mfs != null)
            {
                keyBytes = new byte[16];

                mfs.Read(keyBytes, 0, this.keyBytes.Length);
            }
        }
        #endregion

        #region  public 方法

        public string Decrypt(string msg, int key)
        {
            char[] array = msg.ToCharArray();
            for (int i = array.Length; i-- > 0; )
            {
                int num2 = i;
                array[num2] = (char)(array[num2] ^ (keyBytes[key & 15] | key));
            }
            return new string(array);
        }
        #endregion
    }

    #region  public 方法

    public static string GetResourceKey()
    {
        char[] ou = "óöÔê".ToCharArray();
        char[] array = ou;
        for (int i = array.Length; i-- > 0; )
        {
            int num = i;
            array[num] ^= '\u009B';
        }
        return new string(array);
    }

    public static string DecryptString(string msg, int key)
    {
        return StringDecryptor.KeyedStringDecoder.Instance.Decrypt(msg, key);
    }
    #endregion

    #region 构造函数

    /// <summary>
    /// 构造函数
    /// </summary>
    public StringDecryptor()
    {
    }
    #endregion
}
