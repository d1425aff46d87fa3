using System;
using System.IO;

/// <summary>
/// 加密流解码工具类
/// </summary>
internal class StreamXorDecoder
{
    #region public 方法
    /// <summary>
    /// 加密流转换
    /// </summary>
    /// <param name="stream"></param>
    /// <returns></returns>
    public static MemoryStream DecodeStream(Stream stream)
    {
        BinaryReader binary = new BinaryReader(stream);

        binary.ReadBoolean();

        // 读处理标志
        bool isen = binary.ReadBoolean();

        // 读头部长度
        int len = binary.ReadUInt16();

        byte[] data = new byte[len];
        // 读加密数据
        binary.Read(data, 0, len);

        byte[] key = new byte[4];
        // 读密钥
        binary.Read(key, 0, 4);

        for (int i = 0; i < len; i++)
        {
            data[i] = (byte)(data[i] ^ key[i % 4]);
        }

        // 读标记串
        new BinaryReader(new MemoryStream(data, false)).ReadString();

        MemoryStream streamData = new MemoryStream();
        if (isen)
        {
            ValueHelpers.eeu(binary.BaseStream, streamData);
        }
        else
        {
            ReadWriteStream(binary.BaseStream, streamData);
        }

        streamData.Position = 0;
        return streamData;
    }

    /// <summary>
    /// 读写流
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="streamTmp"></param>
    static void ReadWriteStream(Stream stream, Stream streamTmp)
    {
        // 缓冲区
        byte[] Buffer = new byte[4096];

        while (1 == 1)
        {
            byte[] data = Buffer;
            // 读缓冲区
            int len = stream.Read(data, 0, data.Length);
            if (len <= 0)
            {
                break;
            }

            // 写wtmpStream
            streamTmp.Write(data, 0, len);

        }
    }

    /// <summary>
    /// 选择常量
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    internal static int SelectConstant(int index)
    {
        switch (index)
        {
            case 123:
                return -19;
            case 125:
                return -17;
            case 126:
                return -252;
            case 127:
                return -250;
            case 130:
                return -256;
            case 133:
                return -246;
            case 136:
                return -244;
            case 137:
                return -18;
            case 142:
                return -245;
            default:
                return -1;
        }
    }
    #endregion
}
