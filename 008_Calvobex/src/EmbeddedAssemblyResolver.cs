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
        char[] chars = "¾\u008E¬¯".ToCharArray();
        for (int i = chars.Length; i-- > 0; )
        {
            chars[i] ^= (char)(153 ^ index);
        }
        return new string(chars);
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

    private static Assembly ResolveAssembly(string assemblyName)
    {
        byte[] assemblyBytes = null;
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
                if (EmbeddedAssemblyResolver.TryGetEntry(assemblyName, out entry))
                {
                    if (entry.LoadedAssembly == null)
                    {
                        manifestResourceStream.Seek(entry.Offset, SeekOrigin.Begin);
                        BinaryReader binaryReader = new BinaryReader(manifestResourceStream);
                        assemblyBytes = new byte[binaryReader.ReadInt32() ^ 1554699686];
                        binaryReader.Read(assemblyBytes, 0, assemblyBytes.Length);
                        assemblyBytes = ((MemoryStream)StreamDecompressor.egv(new MemoryStream(assemblyBytes))).ToArray();
                        entry.LoadedAssembly = Assembly.Load(assemblyBytes);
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
        bool found = EmbeddedAssemblyResolver.entries.ContainsKey(name);
        if (found)
        {
            info = (EmbeddedAssemblyResolver.AssemblyEntry)EmbeddedAssemblyResolver.entries[name];
            return true;
        }
        string[] nameParts = new AssemblyName(name).FullName.Split(new char[]
        {
            ','
        });

        IEnumerator enumerator = EmbeddedAssemblyResolver.entries.Keys.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                string key = (string)enumerator.Current;
                if (string.Equals(key.Split(new char[]
                {
                    ','
                })[0], nameParts[0], StringComparison.OrdinalIgnoreCase))
                {
                    info = (EmbeddedAssemblyResolver.AssemblyEntry)EmbeddedAssemblyResolver.entries[key];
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
        long tableOffset = binaryReader.ReadInt64() ^ 55320385L;
        stream.Seek(tableOffset, SeekOrigin.Begin);
        int count = binaryReader.ReadInt32();
        EmbeddedAssemblyResolver.entries = new Hashtable();
        for (int index = 0; index < count; index++)
        {
            string encodedName = binaryReader.ReadString();
            char[] nameChars = new char[encodedName.Length];
            for (int i = 0; i < nameChars.Length; i++)
            {
                nameChars[i] = (char)(encodedName[i] ^ 3914);
            }
            long offset = binaryReader.ReadInt64();
            EmbeddedAssemblyResolver.entries[new string(nameChars)] = new EmbeddedAssemblyResolver.AssemblyEntry(offset);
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
