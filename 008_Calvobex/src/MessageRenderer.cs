using System.Text;
internal static partial class MessageRenderer
{
    internal static string RenderFirst(CacheEntry a)
    {
        StringBuilder b = new StringBuilder( );
        AppendHeader(b);
        b.Append (StringDecryptor.DecryptString("",58611) + CacheEntryExtensions.ToKey(a) + StringDecryptor.DecryptString("",58260));
        AppendFooter(b);
        return b.ToString( );
    }
    internal static string RenderSecond(CacheEntry a)
    {
        StringBuilder b = new StringBuilder( );
        AppendHeader(b);
        b.Append (StringDecryptor.DecryptString("",59588) + CacheEntryExtensions.ToKey(a) + StringDecryptor.DecryptString("",63349));
        AppendFooter(b);
        return b.ToString( );
    }
    internal static string RenderThird(CacheEntry a)
    {
        StringBuilder b = new StringBuilder( );
        AppendHeader(b);
        b.Append (StringDecryptor.DecryptString("",63339) + CacheEntryExtensions.ToKey(a) + StringDecryptor.DecryptString("",61017));
        AppendFooter(b);
        return b.ToString( );
    }
    internal static string RenderFourth(CacheEntry a)
    {
        StringBuilder b = new StringBuilder( );
        AppendHeader(b);
        b.Append (StringDecryptor.DecryptString("",60774) + CacheEntryExtensions.ToKey(a) + StringDecryptor.DecryptString("",60284));
        AppendFooter(b);
        return b.ToString( );
    }
    internal static string RenderFifth(CacheEntry a)
    {
        StringBuilder b = new StringBuilder( );
        AppendHeader(b);
        b.Append (StringDecryptor.DecryptString("",63288) + CacheEntryExtensions.ToKey(a) + StringDecryptor.DecryptString("",58730));
        AppendFooter(b);
        return b.ToString( );
    }
    internal static string RenderSixth(CacheEntry a)
    {
        StringBuilder b = new StringBuilder( );
        AppendHeader(b);
        b.Append (StringDecryptor.DecryptString("",59704) + CacheEntryExtensions.ToKey(a) + StringDecryptor.DecryptString("",62793));
        AppendFooter(b);
        return b.ToString( );
    }
    internal static string RenderSeventh(CacheEntry a)
    {
        StringBuilder b = new StringBuilder( );
        AppendHeader(b);
        b.Append (StringDecryptor.DecryptString("",62544) + CacheEntryExtensions.ToKey(a) + StringDecryptor.DecryptString("",59333));
        AppendFooter(b);
        return b.ToString( );
    }
    internal static string RenderEighth(CacheEntry a)
    {
        StringBuilder b = new StringBuilder( );
        AppendHeader(b);
        b.Append (StringDecryptor.DecryptString("",60087) + CacheEntryExtensions.ToKey(a) + StringDecryptor.DecryptString("",63002));
        AppendFooter(b);
        return b.ToString( );
    }
    internal static string RenderNinth(CacheEntry a)
    {
        StringBuilder b = new StringBuilder( );
        AppendHeader(b);
        b.Append (StringDecryptor.DecryptString("",59621) + CacheEntryExtensions.ToKey(a) + StringDecryptor.DecryptString("",63220));
        AppendFooter(b);
        return b.ToString( );
    }
    internal static string RenderTenth(CacheEntry a)
    {
        StringBuilder b = new StringBuilder( );
        AppendHeader(b);
        b.Append (StringDecryptor.DecryptString("",60203) + CacheEntryExtensions.ToKey(a) + StringDecryptor.DecryptString("",60325));
        AppendFooter(b);
        return b.ToString( );
    }
    internal static string RenderEleventh(CacheEntry a)
    {
        StringBuilder b = new StringBuilder( );
        AppendHeader(b);
        b.Append (StringDecryptor.DecryptString("",60057) + CacheEntryExtensions.ToKey(a) + StringDecryptor.DecryptString("",63500));
        AppendFooter(b);
        return b.ToString( );
    }
    internal static string RenderTwelfth(CacheEntry a)
    {
        StringBuilder b = new StringBuilder( );
        AppendHeader(b);
        b.Append (StringDecryptor.DecryptString("",61632) + CacheEntryExtensions.ToKey(a) + StringDecryptor.DecryptString("",58219));
        AppendFooter(b);
        return b.ToString( );
    }
    internal static string RenderThirteenth(CacheEntry a)
    {
        StringBuilder b = new StringBuilder( );
        AppendHeader(b);
        b.Append (StringDecryptor.DecryptString("",61810) + CacheEntryExtensions.ToKey(a) + StringDecryptor.DecryptString("",57584));
        AppendFooter(b);
        return b.ToString( );
    }
}
