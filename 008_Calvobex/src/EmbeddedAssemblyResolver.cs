using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;

internal class EmbeddedAssemblyResolver
{
    private class AssemblyEntry
    {
        public long Offset;

        public object LoadedAssembly;

        public AssemblyEntry(long offset)
        {
            this.Offset = offset;
        }
    }
    private delegate string NameDecoderFunc(int index);

    #region 静态构造函数

    static EmbeddedAssemblyResolver()
    {
        EmbeddedAssemblyResolver.syncRoot = new object();
        EmbeddedAssemblyResolver.nameDecoder = new NameDecoderFunc(EmbeddedAssemblyResolver.DecodeName);
    }
    #endregion

    #region  public 方法

    public static void HookAssemblyResolve()
    {
        if (EmbeddedAssemblyResolver.hooked == 0)
        {
            try
            {
                Monitor.Enter(syncRoot);
                if (EmbeddedAssemblyResolver.hooked == 0)
                {
                    AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(EmbeddedAssemblyResolver.OnAssemblyResolve);
                    EmbeddedAssemblyResolver.hooked = 1;
                }
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }
        }
    }

    public static string DecodeName(int index)
    {
        char[] ou = "¾\u008E¬¯".ToCharArray();
        char[] array = ou;
        for (int i = array.Length; i-- > 0; )
        {
            int num = i;
            array[num] ^= (char)(153 ^ index);
        }
        return new string(array);
    }

    /// <summary>
    /// 引用时，可加载资源
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    /// <returns></returns>
    private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
    {
        return EmbeddedAssemblyResolver.ResolveAssembly(args.Name);
    }

    private static Assembly ResolveAssembly(string an)
    {
        byte[] oh = null;
        Monitor.Enter(EmbeddedAssemblyResolver.syncRoot);
        try
        {
            Stream manifestResourceStream = typeof(EmbeddedAssemblyResolver).Assembly.GetManifestResourceStream(EmbeddedAssemblyResolver.nameDecoder(114));
            if (manifestResourceStream != null)
            {
                if (EmbeddedAssemblyResolver.entries == null)
                {
                    EmbeddedAssemblyResolver.LoadEntries(manifestResourceStream);
                }
                EmbeddedAssemblyResolver.AssemblyEntry entry;
                if (EmbeddedAssemblyResolver.TryGetEntry(an, out entry))
                {
                    if (entry.LoadedAssembly == null)
                    {
                        manifestResourceStream.Seek(entry.Offset, SeekOrigin.Begin);
                        BinaryReader binaryReader = new BinaryReader(manifestResourceStream);
                        oh = new byte[binaryReader.ReadInt32() ^ 1554699686];
                        binaryReader.Read(oh, 0, oh.Length);
                        oh = ((MemoryStream)StreamDecompressor.egv(new MemoryStream(oh))).ToArray();
                        entry.LoadedAssembly = Assembly.Load(oh);
                    }
                    return (Assembly)entry.LoadedAssembly;
                }
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            Monitor.Exit(EmbeddedAssemblyResolver.syncRoot);
        }
        return null;
    }
    #endregion

    #region  private 方法

    private static bool TryGetEntry(string name, out EmbeddedAssemblyResolver.AssemblyEntry info)
    {
        info = null;
        bool ouh = EmbeddedAssemblyResolver.entries.ContainsKey(name);
        if (ouh)
        {
            info = (EmbeddedAssemblyResolver.AssemblyEntry)EmbeddedAssemblyResolver.entries[name];
            return true;
        }
        string[] array = new AssemblyName(name).FullName.Split(new char[]
        {
            ','
        });

        IEnumerator enumerator = EmbeddedAssemblyResolver.entries.Keys.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                string text = (string)enumerator.Current;
                if (string.Equals(text.Split(new char[]
                {
                    ','
                })[0], array[0], StringComparison.OrdinalIgnoreCase))
                {
                    info = (EmbeddedAssemblyResolver.AssemblyEntry)EmbeddedAssemblyResolver.entries[text];
                    return true;
                }
            }
        }
        finally
        {
            IDisposable disposable = enumerator as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
        return false;
    }

    /// <summary>
    /// 加载资源列表
    /// </summary>
    /// <param name="stream"></param>
    private static void LoadEntries(Stream stream)
    {
        BinaryReader binaryReader = new BinaryReader(stream);
        long num = binaryReader.ReadInt64() ^ 55320385L;
        stream.Seek(num, SeekOrigin.Begin);
        int count = binaryReader.ReadInt32();
        EmbeddedAssemblyResolver.entries = new Hashtable();
        for (int index = 0; index < count; index++)
        {
            string empty = binaryReader.ReadString();
            char[] array = new char[empty.Length];
            for (int num4 = 0; num4 < array.Length; num4++)
            {
                array[num4] = (char)(empty[num4] ^ 3914);
            }
            long ouh = binaryReader.ReadInt64();
            EmbeddedAssemblyResolver.entries[new string(array)] = new EmbeddedAssemblyResolver.AssemblyEntry(ouh);
        }
    }
    #endregion

    #region  private 字段

    private static object syncRoot;

    private static int hooked;

    private static Hashtable entries;

    private static EmbeddedAssemblyResolver.NameDecoderFunc nameDecoder;
    #endregion
}
